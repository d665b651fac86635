/*
 * Defines a web-callable WCF contract that resolves a server alias to a service id and a cloud
 * management endpoint. It also looks up an alias by server id and accepts pings and reports that a
 * server may be down.
 */
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace R3.Avalanche.Types
{
  [ServiceContract] //don't specify protocol, leave it to the client to init
  public interface IServerLocationService
  {
    /// <summary>
    /// The wrapped body style lets the out IPEndPoint travel in the response next to the returned
    /// string.
    /// </summary>
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    string GetServiceIdForServer(string serverAlias, out IPEndPoint cloudManagementAddress);

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    void Ping();

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    void ReportServerMightBeDown(string serverAlias);


    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    string GetServerAlias(System.Guid serverId);
  }
}
