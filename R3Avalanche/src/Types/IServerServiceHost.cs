/*
 * Describes the host that starts and stops the server's services. It reports the state of logins,
 * sessions, agents and cloud locations, and raises critical news events.
 */
using System;
using System.Collections.Generic;
using System.Net;
using R3.Avalanche.Cloud;
using R3.Avalanche.Server;

namespace R3.Avalanche.Types
{
  public interface IServerServiceHost:IServerInfoWCF
  {
    event Action<ServerCriticalNewsType> OnServerCriticalNews;
    bool HasUsersLoggedIn { get; }
    bool HasActiveSessions { get; }
    List<string> ActiveSessionSummaries { get; }
    List<string> ConnectedUserSummaries { get; }
    List<IPEndPoint> CloudManagementLocations { get; }
    List<ServerAgentInfo> ActiveAgents { get; }
	
    void StartServerServices(IServerOutputTarget outputTarget, RuntimeConfiguration initialRuntimeConfiguration, string pluginsPath);
    void ShutdownServerServices();
	  /// <summary>
	  /// Exposes the IServerServices aggregate, which has its own Start and Stop methods.
	  /// </summary>
	  IServerServices ServerService { get; }
	}

}
