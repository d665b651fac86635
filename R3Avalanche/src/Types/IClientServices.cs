using System;
using System.Runtime.Remoting;
using R3.Avalanche.Client;
using R3.Avalanche.SimVars;
using R3.Avalanche.Utils;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Combines user detail lookup and user events with scenario, session, file, storage and lock
    /// calls.
    /// </summary>
    public interface IClientServices : IUserDetailsSource, IUserDetailsEventSource
    {
        /// <summary>
        /// Dispose is declared directly rather than through IDisposable, so a using block cannot
        /// take this type.
        /// </summary>
        void Dispose();


        string CurrentUser { get; }

        ConnectionStatus ConnectionStatus { get; }


        #region Scenario Modification.

        /// <summary>
        /// Start and Finish take the same login and scenario id. IsScenarioBeingModified reports
        /// that state to other callers.
        /// </summary>
        void StartModifyingScenario(string login, int scenarioId);
        void FinishModifyingScenario(string login, int scenarioId);
        ScenarioModificationStateResponse IsScenarioBeingModified(string login, int scenarioId);

        #endregion

        // Get the list of scenarios known to the system
        ScenarioDetails[] GetScenarioList(bool latestVersionOnly, bool includeScenarioImages, params ScenarioPermission[] requiredPermissions);

        /// <summary>
        /// Active, locked and group mode are each filtered by a BoolCondition. The permissions list
        /// is params, so it may be empty.
        /// </summary>
        ScenarioDetails[] GetScenarioList(BoolCondition activeCondition, BoolCondition lockedCondition, BoolCondition groupModeCondition, bool latestVersionOnly, bool includeScenarioImages, params ScenarioPermission[] requiredPermissions);

        ScenarioDetails[] GetMyScenarioList(bool latestVersionOnly, bool includeScenarioImages);

        string[] GetScenarioCategoryList();

        /// <summary>
        /// One scenario id can have several version numbers. A ScenarioKey below names one specific
        /// version.
        /// </summary>
        int[] GetVersionNumbersOfScenario(int scenarioId);

        //Returns the most recent version of a given scenario Id.
        int? GetLatestVersionOfScenario(int scenarioId);

        // Save after updating scenario-details
        void SaveChangesToScenarioDetails(ScenarioDetails scenario);

        // Save after making changes to a Scenario.
        void SaveChangesToScenario(Scenario scenario);

        // Add a new scenario and return the id of the new scenario.
        ScenarioKey AddNewScenario(string name, string category, string frameworkId, bool groupMode, ScenarioType type);

        // Add a new scenario from another location
        //  scenario details define new scenario ID
        int AddNewScenario(ScenarioDetails details, ScenarioStructure structure, AssessmentGuide assessGuide);

        // Add a new scenario version based on the specified one and return the id of the new version
        int AddNewScenarioVersion(ScenarioKey sourceScenario, string newVersionSynopsis, bool disableSource);

        /// <summary>
        /// The caller supplies requestId. The call returns nothing, so the new scenario key does
        /// not come back from this call.
        /// </summary>
        void DuplicateScenarioVersion(Guid requestId, ScenarioKey sourceScenarioKey, string newScenarioName, string versionSynopsis, bool newScenario, bool disableSource);
        /// <summary>
        /// Deletes one version only, named by its ScenarioKey.
        /// </summary>
        void DeleteScenarioVersion(ScenarioKey scenarioToDelete);

        // Retrieve the details of the specified scenario.
        ScenarioDetails GetScenarioDetails(ScenarioKey scenarioKey);

        // Retrieve the scenario with the given ID (useful when giving back to the server)
        Scenario GetScenario(ScenarioKey scenarioKey, ProgressHandler handler = null);

        /// <summary>
        /// Looked up by snapshot Guid rather than by ScenarioKey.
        /// </summary>
        ScenarioDetails GetScenarioSnapshot(Guid scenarioSnapshotId);

        // Find out which sessions a scenario has been assigned to. 
        int[] GetSessionIdsForScenarioVersion(ScenarioKey scenarioKey);
        void DeleteSession(int sessionId);
        /// <summary>
        /// Reports whether any session uses this version, the same link
        /// GetSessionIdsForScenarioVersion lists.
        /// </summary>
        bool IsScenarioVersionUsedByAnySessions(ScenarioKey scenarioKey);

        // Get the list of sessions known to the system
        SessionDetails[] GetActiveSessionDetails(bool groupSessionsOnly, Set<ScenarioPermission> requiredPermissions, params SessionState[] states);
        /// <summary>
        /// Takes no login, so the result is scoped to the user this service is acting for.
        /// </summary>
        SessionDetails[] GetRejoinableSessionDetailsForUser();

        SessionDetails GetStoredSessionDetails(int sessionId);

        /// <summary>
        /// Unlike the overload above, this returns every stored session that matches the
        /// permissions and states.
        /// </summary>
        SessionDetails[] GetStoredSessionDetails(Set<ScenarioPermission> requiredPermissions, params SessionState[] states);

        // Get a history for previous session
        SessionHistory GetSessionHistory(int session_id, ProgressHandler progressHandler = null);

        // Get the session assessment for a stored session
        SessionAssessment GetSessionAssessment(int session_id);
        /// <summary>
        /// Added and deleted history items travel with the assessment and competencies in one call.
        /// </summary>
        void UpdateSessionAssessment(int session_id, SessionAssessment assessment, CompetencyEntry[] competencies, List<HistoryItemDetails> historyItems, List<HistoryItemDetails> deletedHistoryItems);

        // Update the caption of a session
        void UpdateSessionCaption(int sessionId, string caption);

        // Get the list of competencies for a stored session
        CompetencyEntry[] GetCompetenciesForSession(int sessionId);

        // Get the list of competencies allocated to a scenario
        CompetencyEntry[] GetCompetenciesForScenario(ScenarioKey scenarioKey);

        // Get the list of competencies for a user
        CompetencyEntry[] GetCompetenciesForUser(string userLogin);

        /// <summary>
        /// Takes no filter, unlike the session, scenario and user variants above.
        /// </summary>
        CompetencyEntry[] GetAllCompetencies();

        //Trash session
        void UpdateSessionTrashStatus(int sessionId, bool isThrashed);

        // Log out the specified user
        void LogoutUser();

        // Add the specified user
        void AddUser(UserDetails userDetails);
        // Remove the specified user
        void RemoveUser(string userToRemove);

        // User Changes Their Password
        void UpdateUserPassword(VolatileEncryptedString oldPassword, VolatileEncryptedString newPassword);

        // Update an existing user
        void UpdateUserDetails(UserDetails userDetails);

        // Get the company configuration
        CompanyConfig GetCompanyConfig();

        ServerCapabilities GetServerCapabilities();

        // Update the company configuration
        void UpdateCompanyConfig(string login, CompanyConfig config);

        // Get the licenced features
        IAvalancheFeatures GetLicencedFeatures();

        FileDetailsInfo GetSubmissionFileDetailsOnly(string fileID);
        /// <summary>
        /// Takes a Set of ids, so duplicates are not passed and one detail entry is looked up per
        /// distinct id.
        /// </summary>
        FileDetailsInfo[] GetSubmissionFileDetailsOnly(Set<string> fileID);

        #region Content File Library Handling

        /// <summary>
        /// Types are params, so the call may be made with none.
        /// </summary>
        FileDetailsInfo[] GetLibraryContentFileList(params FileType[] types);
        void UpdateContentFileDetailsOnly(FileDetailsInfo fileDetails);
        FileDetailsInfo GetContentFileDetailsOnly(string fileID);
        /// <summary>
        /// Returns a list because several library files can share the same MD5 hash.
        /// </summary>
        List<FileDetailsInfo> GetContentFileDetailsOnlyInTheLibraryFromHash(string md5hash);
        bool ContentFileExists(string fileID);
        /// <summary>
        /// Returned as raw bytes, so callers compare hashes byte for byte.
        /// </summary>
        byte[] GetPluginSynchronizationHash();

        #endregion

        // override leasing stuff so that we always remain connected to the server
        object GetLifetimeService();

        /// <summary>
        /// Matches the MarshalByRefObject member of the same name and is used with
        /// GetLifetimeService for .NET remoting.
        /// </summary>
        ObjRef CreateObjRef(Type requestedType);

        /// <summary>
        /// Filters only by permissions, with no session state filter.
        /// </summary>
        SessionDetails[] GetAllSessionsDetails(Set<ScenarioPermission> requiredPermissions);

        #region Amazon S3 Implementation

        /// <summary>
        /// Remote storage calls. The StandaloneOnly pair further down is the standalone mode
        /// counterpart.
        /// </summary>
        string Remote_DownloadFromStorage(ContentFileStorageLocation storageLocation);

        string Remote_UploadToStorage(ContentFileStorageLocation storageLocation);

        #endregion

        // Create a content file with a unique ID from use in a given inject
        void CreateInjectSpecificContentFromLibrary(string fromContentId, string toContentId);

        /// <summary>
        /// Lists every version of one scenario, unlike the latest-only lists above.
        /// </summary>
        ScenarioDetails[] GetAllVersionScenarioList(int scenarioId, bool includeScenarioImages);

        string GetZippedPluginDownload();

        // Get the list of scenarios known to the system
        Dictionary<ScenarioPermission, List<ScenarioDetails>> GetScenarioPermissionList();

        /// <summary>
        /// Takes a Set, so each required permission appears at most once.
        /// </summary>
        List<ScenarioDetails> GetLatestPermittedScenarios(Set<ScenarioPermission> requiredPermission);

        EditableScenarioDetails[] GetEditableScenarioList();

        #region Sharing

        GetScenarioPermissionsResponse GetPermissionList(int scenarioId);
        /// <summary>
        /// User permissions are keyed by string and group permissions by Guid, in separate
        /// dictionaries. sharingEnabled is nullable.
        /// </summary>
        void SetPermissionList(int scenarioId, bool? sharingEnabled, Dictionary<string, ScenarioPermissions> userPermission, Dictionary<Guid, ScenarioPermissions> groupPermission);

        #endregion

        // To deal with cleaning up any associated files.
        void VoidSession(int sessionId);

        /// <summary>
        /// Each Acquire should be matched by the Release for the same session id.
        /// </summary>
        void AcquireAssessmentLock(int sessionId);
        void ReleaseAssessmentLock(int sessionId);

        #region Video Debrief

        /// <summary>
        /// Debrief locks follow the same Acquire and Release pairing as the assessment lock.
        /// </summary>
        void AcquireDebriefLock(int sessionId);
        void ReleaseDebriefLock(int sessionId);

        #endregion

        #region Amazon S3 Implementation (standalone mode only)

        string StandaloneOnly_DownloadFromStorage(ContentFileStorageLocation storage);
        /// <summary>
        /// Takes a local file together with its storage location and returns nothing.
        /// </summary>
        void StandaloneOnly_UploadToStorage(ContentFileStorageLocation fileStorage, string consumableLocalFile);

        #endregion

        /// <summary>
        /// Content updates are grouped by storage category together with the file details.
        /// </summary>
        UpdateContentResponse UpdateContent(StorageContentCategory contentCategory, FileDetailsInfo detailsInfo);

        #region ImportScenario lock related methods

        /// <summary>
        /// Begin and Finish bracket a scenario import and should be called as a pair.
        /// </summary>
        void BeginImportingScenario();
        void FinishImportingScenario();

        #endregion
    }
}
