/*
 * Gathers the server's service objects, configuration, shared object repository and WCF publisher
 * behind one interface. It adds Start and Stop, failure reporting and critical news events.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using R3.Avalanche.Cloud;
using ObjectSynchronization;
using R3.Avalanche.Server;


namespace R3.Avalanche.Types
{
  public interface IServerServices
  {
    event Action<ServerCriticalNewsType> OnServerCriticalNews;
    
    bool IsLocal { get; }
    /// <summary>
    /// UserMembershipService is the only service property here with a setter, so it can be replaced
    /// after construction.
    /// </summary>
    IUserMembershipService UserMembershipService { get; set; }
	  IScenarioService ScenarioService { get; }
	  ISessionService SessionService { get; }
    ICompetencyService CompetencyService { get; }
    IUserService UserService { get; }
    ICompanyService CompanyService { get; }
    IFilerService FilerService { get;}
    IRoomManagementService RoomManagementService { get; }
    ICloudCapabilityService CloudCapabilityService { get; }
	  IStorageService StorageService { get; }
    RuntimeConfiguration RuntimeConfiguration { get; }
    ServerConfiguration ServerConfiguration { get; }

    ISharedObjectMasterRepositoryWCF GlobalSyncRepository { get; }
    List<ServerAgentInfo> ActiveAgents { get; }

    WCFMultiHoster GlobalWcfPublisher { get; }

    void HandleServiceFailure(string failureMessage);

    /// <summary>
    /// Takes the same ServerCriticalNewsType that OnServerCriticalNews subscribers receive.
    /// </summary>
    void FireServerCriticalNewsEvent(ServerCriticalNewsType criticalNews);
    event Action<string> OnServiceFailure;

    void Start(bool isStandaloneMode);
    void Stop();
  }
}
