using System.ServiceModel;
using R3.Avalanche.Types;

namespace R3.Avalanche.Server
{
    /// <summary>
    /// Contract for exposing the server's configuration to a client. Since the server's
    /// configuration can change over time (due to DB setting changes), a client using
    /// this interface must (re)retrieve the configuration info before (re)connecting
    /// to the server.
    /// </summary>
    [ServiceContract]
    public interface IServerInfoWCF
    {
        #region Utility functions exposed via WCF

        /// <summary>
        /// Allow clients to retrieve the server's current configuration.
        /// </summary>
        [OperationContract]
        ServerConfiguration GetConfiguration();


        /// <summary>
        ///  Allow clients to test connectivity to the server.
        /// </summary>
        [OperationContract]
        void Ping();

        #endregion
    }
}
