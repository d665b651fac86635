/*
 * Defines the duplex WCF contract through which clients lock, list, version, save, duplicate,
 * import and set permissions on scenarios. Most operations take a login string first,
 * DuplicateScenarioVersion puts a request Guid before it, and several take no login at all.
 * StartModifyingScenario and FinishModifyingScenario both take a login and scenario id, and
 * IsScenarioBeingModified queries that state. The service can call clients back through the
 * IReconnectibleClient callback contract.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using R3.Avalanche.Types;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
  /// <summary>
  /// CallbackContract makes this a duplex contract, so a session opened on it carries an
  /// IReconnectibleClient channel the service can call. The inherited duplex, reconnect and ping
  /// contracts add their operations to the same endpoint.
  /// </summary>
  [ServiceContract(CallbackContract = typeof(IReconnectibleClient))]
  public interface IScenarioServiceWCF : IAvalancheDuplexServiceWcf, IReconnectibleService, IPingableService
  {
    [OperationContract]
    void StartModifyingScenario(string login, int scenarioId);
    [OperationContract]
    void FinishModifyingScenario(string login, int scenarioId);
    [OperationContract]
    ScenarioModificationStateResponse IsScenarioBeingModified(string login, int scenarioId);
    /// <summary>
    /// Compared with IScenarioStore.GetScenarioList, this version adds a login, a startIndex and
    /// quantityRequested window, an image switch and a permission filter. It returns a response
    /// object rather than a bare array.
    /// </summary>
    [OperationContract]
    GetScenarioListResponse GetScenarioList(string login, BoolCondition activeCondition, BoolCondition lockedCondition, 
      BoolCondition groupModeCondition, bool latestVersionOnly, bool includeScenarioImages, int startIndex, int quantityRequested, Set<ScenarioPermission> requiredPermissions);
    [OperationContract]
    string[] GetCategoryList(string login);
    [OperationContract]
    int[] GetVersionNumbersOfScenario(string login, int scenarioId);
    /// <summary>
    /// The return type is int?, so the reply can carry no version number, which a plain int could
    /// not express.
    /// </summary>
    [OperationContract]
    int? GetLatestVersionOfScenario(string login, int scenarioId);
    [OperationContract]
    void SaveChangesToScenarioDetails(string login, ScenarioDetails scenarioDetails);
    /// <summary>
    /// The content ids travel with the details, the same list that
    /// IScenarioStore.RefreshContentUsedOfScenario accepts along with a scenario key.
    /// </summary>
    [OperationContract]
    void SaveChangesToScenarioOptimized(string login, ScenarioDetails scenarioDetails, string[] allUsedContentIds);
    [OperationContract]
    void SaveChangesToScenario(string login, Scenario scenario);
    [OperationContract]
    ScenarioKey AddNewBlankScenario(string login, string name, string category, string frameworkId, bool groupMode, ScenarioType type);
    [OperationContract]
    int AddNewScenario(string login, ScenarioDetails details, ScenarioStructure structure, AssessmentGuide assessGuide);
    [OperationContract]
    int AddNewScenarioVersion(string login, ScenarioKey sourceScenario, string newVersionSynopsis, bool disableSource);
    [OperationContract]
    void DeleteScenarioVersion(string login, ScenarioKey scenarioToDelete);
    [OperationContract]
    ScenarioDetails GetScenarioDetails(string login, ScenarioKey scenario);
    [OperationContract]
    GetScenarioResponse GetScenario(string login, ScenarioKey scenarioKey);
    [OperationContract]
    ScenarioDetails GetScenarioSnapshot(string login, Guid scenarioSnapshotId);
    [OperationContract]
    ContentSynchronizationInfo GetScenarioContentSyncInfo(ScenarioKey scenarioKey);
    [OperationContract]
    ScenarioDetails[] GetAllVersionScenarioList(int scenarioId, bool includeScenarioImages);
    /// <summary>
    /// Returns void, so no result comes back on this call. IScenariosServiceListener has a
    /// HandleScenarioDuplicationFinished callback that takes a ScenarioDuplicationResult.
    /// </summary>
    [OperationContract]
    void DuplicateScenarioVersion(Guid requestId, string login, ScenarioKey sourceScenarioKey, string newScenarioName, string versionSynopsis, bool newScenario, bool disableSource);
    [OperationContract]
    int GetScenarioCount();
    [OperationContract]
    bool CanCleanUpTaskRun();
    [OperationContract]
    void BeginImportingScenario(string currentUser);
    [OperationContract]
    void FinishImportingScenario(string currentUser);
    [OperationContract]
    GetScenarioPermissionsResponse GetPermissionLists(int scenarioid);
    /// <summary>
    /// sharingEnabled is bool?, so a call can leave it without a value while still passing both
    /// permission maps. WCF serializes the dictionaries as key/value collections.
    /// </summary>
    [OperationContract]
    void SetPermissionLists(int scenarioid, bool? sharingEnabled, Dictionary<string, ScenarioPermissions> userPermission, Dictionary<Guid, ScenarioPermissions> groupPermission);
    [OperationContract]
    Set<int> GetLatestPermittedScenarioIds(string userLogin, Set<ScenarioPermission> requiredPermissions);
    [OperationContract]
    List<ScenarioDetails> GetLatestPermittedScenarios(string userLogin, Set<ScenarioPermission> requiredPermissions);
    [OperationContract]
    Dictionary<ScenarioPermission, List<ScenarioDetails>> GetScenarioPermissionList(string userLogin);
    [OperationContract]
    Set<string> GetPermittedUsersForScenario(int scenarioId, Set<ScenarioPermission> requiredPermissions);
    [OperationContract]
    void CopyScenarioPermission(int fromScenarioId, int toScenarioId);
    [OperationContract]
    EditableScenarioDetails[] GetEditableScenarioList(string login);
    [OperationContract]
    bool IsPermittedToPlay(string login, ScenarioKey scenarioKey);
	}
}
