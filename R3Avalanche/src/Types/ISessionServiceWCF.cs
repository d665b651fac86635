using System.ServiceModel;
using R3.Avalanche.Types;
using System.Collections.Generic;


namespace R3.Avalanche.Types
{
  /// <summary>
  /// This is the public API for the session service.
  /// All methods must take in a parameter before thir normal paramters. The parameter must have the name 'login'. It must be the login of the user performance the action. 
  /// The first thing each method should do is check whether the user has permission to do that thing. If not, it should throw a PermissionDeniedException. 
  /// The permissions of a user can be queried with the GetPermissionLists() method, which is defined on IUserService.
  /// Each method of server manager that will be arrive from the client should be added here and have a retry attribute assigned appropriately.
  /// The retry attibute states how many times this method should be retried should an arbitrary exception occur. 
  /// By default its -1 meaning retried indefinetely. If there is a risk of having multiple copies of rows saved to the database, the retry attribute should be set to 0, meaning don't retry
  /// You need to 1) define the method in the interface ass well as the implmentation and optionally the call back. You will also need to add an operation contract and have a retry attribute assigned.
  /// </summary>
  [ServiceContract(CallbackContract = typeof(IReconnectibleClient))]
  public interface ISessionServiceWCF : IAvalancheDuplexServiceWcf, IReconnectibleService, IPingableService
  {
    /// <summary>
    /// OperationContract on a getter exposes an operation named get_HasActiveSessions. The property
    /// itself is not part of the contract.
    /// </summary>
    bool HasActiveSessions { [OperationContract] get; }
    List<string> ActiveSessionSummaries { [OperationContract] get; }

    [OperationContract]
    int[] GetSessionIdsForScenarioVersion(string login, ScenarioKey scenarioKey);

    [OperationContract]
    bool IsScenarioVersionUsedByAnySessions(string login, ScenarioKey scenarioKey);

    /// <summary>
    /// params only affects C# callers compiled against this interface. On the wire, states is an
    /// ordinary array.
    /// </summary>
    [OperationContract]
    SessionDetails[] GetActiveSessionDetails(string login, Set<ScenarioPermission> requiredPermissions, bool groupSessionsOnly, params SessionState[] states);

    [OperationContract]
    SessionDetails[] GetRejoinableSessionDetailsForUser(string login);
    
    [OperationContract]
    SessionDetails GetStoredSessionDetailsForSessionId(string login, int sessionId);

    [OperationContract]
    SessionDetails[] GetStoredSessionDetails(string login, Set<ScenarioPermission> requiredPermissions, params SessionState[] states);

    [OperationContract]
    string[] GetSessionHistory(string login, int session_id);

    /// <summary>
    /// Takes no login, so it falls outside the login-first convention in the summary above, as do
    /// UpdateSessionCaption, UpdateSessionTrashStatus, UpdateSessionState, UpdateSessionDetails,
    /// BroadcastSessionNews, UpdateCachedState and HintSessionShutdown.
    /// </summary>
    [OperationContract]
    string GetSessionHistoryTransferId(int sessionId);

    [OperationContract]
    SessionAssessment GetSessionAssessment(string login, int session_id);

    /// <summary>
    /// Both variants send updated history items and the Guids of deleted ones. Only this one also
    /// sends the whole SessionAssessment.
    /// </summary>
    [OperationContract]
    void UpdateSessionAssessment(string login, int session_id, SessionAssessment assessment, bool isFinalised, CompetencyEntry[] competencies, List<HistoryItemDetails> updatedHistoryItems, List<System.Guid> deletedHistoryItemIds);

    [OperationContract]
    void UpdateSessionAssessmentOptimized(string login, int session_id, bool isFinalised, CompetencyEntry[] competencies, List<HistoryItemDetails> updatedHistoryItems, List<System.Guid> deletedHistoryItemIds);

    [OperationContract]
    void DeleteSession(string login, int sessionId);

    [OperationContract]
    SessionDetails[] GetAllSessionsDetails(string user, Set<ScenarioPermission> requiredPermissions);

    [OperationContract]
    void UpdateSessionCaption(int sessionId, string caption);

    [OperationContract]
    void UpdateSessionTrashStatus(int sessionId, bool isThrashed);

    [OperationContract]
    void UpdateSessionState(int sessionId, SessionState sessionState);

    [OperationContract]
    void VoidSession(string login, int sessionId);

    /// <summary>
    /// Pair each acquire with the matching release for the same login and sessionId. The debrief
    /// lock below follows the same rule.
    /// </summary>
    [OperationContract]
    void AcquireAssessmentLock(string login, int sessionId);

    [OperationContract]
    void ReleaseAssessmentLock(string login, int sessionId);

    [OperationContract]
    void AcquireDebriefLock(string login, int sessionId);

    [OperationContract]
    void ReleaseDebriefLock(string login, int sessionId);

    [OperationContract]
    void UpdateSessionDetails(int sessionId, SessionDetails sessionDetails);

    [OperationContract]
    [RetryCount(0)]  //this method has absolutely no risk of having multiple copies of the active session record. This is because if this method gets rerun it will either return the exact same response as the initial response, or perhaps succeed (cos initial timed out before return) then obtain active session proxy in BeginSession() in ConnectToSession() in WCFProxy, which is fatal (would fail) and essential to the system.
    ActiveSessionConnectorResponse CreateNewSession(string login, string description, ScenarioKey scenarioKey);

    /// <summary>
    /// Takes no login, unlike CreateNewSession and ResumeSession, though all three return
    /// ActiveSessionConnectorResponse.
    /// </summary>
    [OperationContract]
    ActiveSessionConnectorResponse GetActiveSessionProxy(int sessionId);

    [OperationContract]
    ActiveSessionConnectorResponse ResumeSession(string login, int sessionId);

    [OperationContract]
    void BroadcastSessionNews(SessionNewsType type, SessionDetails sessionDetails, string[] relevantPeople);

    /// <summary>
    /// connectedUserLogins is given together with the session details and whether the session
    /// should remain active.
    /// </summary>
    [OperationContract]
    void UpdateCachedState(SessionDetails sessionDetails, bool shouldRemainActive, List<string> connectedUserLogins);

    [OperationContract]
    void HintSessionShutdown(int sessionId);

	}
}
