/*
 * Exposes a session's id, state, session time, scenario time, participants and user info as WCF
 * operations.
 */
using System;
using System.ServiceModel.Web;
using System.Xml.Serialization;
using R3.Avalanche.Types;
using System.ServiceModel;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
  [ServiceContract]
  public interface ISessionStateLookup
	{
    /// <summary>
    /// Putting OperationContract on a getter exposes that property accessor as its own operation.
    /// </summary>
    int SessionId { [OperationContract] get; }
    SessionState SessionState { [OperationContract] get; }
    TimeSpan SessionTime { [OperationContract] get; }
    DateTime ScenarioTime { [OperationContract] get; }
    [OperationContract]
    ParticipantList GetPeopleInvolved();
    [OperationContract]
    UserInfo GetUserInfo(string login);
	}
}
