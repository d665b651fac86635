/*
 * Declares the core client contracts. IClientSystem is the hub for login, server and session
 * connection, quotas, remote devices, and managers such as uploads, downloads and audio, and it
 * reports progress through events. Contact book and communication interfaces cover the real people
 * and robots a user can reach. Transfer interfaces move content to and from storage. A monitoring
 * system attaches to a session, handles pause, resume, interrupt and scenario inject
 * notifications, and detaches again. The enums name the states and choices that these contracts
 * report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using R3.Avalanche.Cloud;
using R3.Avalanche.Facilitator;
using R3.Avalanche.Plugin;
using R3.Avalanche.Server;
using R3.Avalanche.Types;
using R3.Avalanche.Updates;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client
{
    [Serializable]
    public enum AssessmentScreenArea
    {
        None,
        Storyboard
    }

    [Serializable]
    public enum GuiLevelForUndo
    {
        All,
        RegionOnly
    }

    public enum NavStyle
    {
        FORWARD,
        SIDEWAYS,
        FROMHOME,
        BACK,
        HOME,
        NEWHOME
    }

    public enum UploadType
    {
        AddNew,
        Update
    }

    /// <summary>
    /// Connection state to the server, read through IClientSystem.ConnectionStatus and passed to
    /// OnConnectionStatusChangedEventHandler.
    /// </summary>
    public enum ConnectionStatus
    {
        AwaitingFirstConnect,
        Connected,
        Connecting,
        LostConnectionRetryRequired,
        LostConnectionGivenUp,
        Reconnecting
    }

    /// <summary>
    /// State of joining a session, exposed separately through IClientSystem.ConnectionStatusDetails
    /// rather than through the server-level ConnectionStatus.
    /// </summary>
    public enum SessionConnectionStatus
    {
        ConnectingToServer,
        CreatingSessionAtServer,
        ConnectionToSessionAtServer,
        Connected,
        Failed
    }

    public delegate void GiftRepositoryEventHandler(object sender, GiftRepositoryEventArgs args);

    public delegate void ScreenRequestHandler(object sender, ScreenRequest args);

    public delegate void OnConnectionStatusChangedEventHandler(ConnectionStatus connectionStatus);

    public delegate void OnNewRemoteDeviceDetectedHandler(string deviceId, string deviceName);

    /// <summary>
    /// Signature of the OnRemoteDeviceAuthorizationChanged event, which gives the device id and its
    /// new authentication status.
    /// </summary>
    public delegate void OnRemoteDeviceAuthorizationChangedHandler(string remoteId, DeviceAuthenticationStatus authenticationStatus);

    public enum ContactChangeType
    {
        ContactAdded,
        ContactModified,
        ContactDeleted,
    }
    #region call descendent interfaces
    /// <summary>
    /// Selects which detail ICommunicationContact.Contact returns. The email and phone id forms are
    /// separate members from the plain email address and phone number.
    /// </summary>
    public enum ContactType
    {
        EmailAddressId,
        PhoneNumberId,
        EmailAddress,
        PhoneNumber
    }

    public interface ICommunicationContact
    {
        string Id { get; }
        string UniqueId { get; }
        string UserLogin { get; }
        string DisplayName { get; }
        string EmailAddress { get; }
        string PhoneNumber { get; }
        bool Visible { get; }
        bool HasEmailAddress { get; }
        bool HasPhoneNumber { get; }

        string Contact(ContactType type);
        /// <summary>
        /// Returns whether the search string matches this contact and reports through isExactMatch
        /// whether the match was exact.
        /// </summary>
        bool IsMatch(string contact_search_string, out bool isExactMatch);
    }

    public interface ICommunicationHub
    {
        void HandlePhoneCallRequested(object sender, PhoneCallDialRequest args);
        void HandleEmailComposeRequested(object sender, EmailComposeRequest args);
        void HandleTextMessageComposeRequested(object sender, TextMessageComposeRequest args);
    }

    /// <summary>
    /// Read-only, enumerable lookup in which real people are keyed by login and robots by robot id.
    /// FindContact and GetContact take the same arguments, and two flags choose whether real
    /// contacts, fake contacts or both are searched.
    /// </summary>
    public interface IReadOnlyContactBook : IEnumerable
    {
        RealPersonContact FindRealPerson(string login);
        RobotContact FindRobotPerson(string robotId);
        ICommunicationContact FindContact(string contact_search_string, bool include_real_contacts, bool include_fake_contacts);
        ICommunicationContact GetContact(string contact_search_string, bool include_real_contacts, bool include_fake_contacts);
        bool ContainsRealPerson(string login);
        bool ContainsRobotPerson(string robotId);
        bool ContainsContact(ICommunicationContact contact);
        ICommunicationContact GetContactByDetails(string details, string display_name);
    }
    #endregion

    public interface ITaggable
    {
        string Tag { get; }
    }

    /// <summary>
    /// Bundles what a transfer needs: standalone mode, server address, transfer port and security
    /// key, a default upload location, and LocalOnly_ and Remote_ pairs of methods that move
    /// content to and from a storage location.
    /// </summary>
    public interface ITransferCapability
    {
        bool IsStandalone { get; }
        string ServerAddress { get; }
        int TransferPort { get; }
        byte[] ServerSecurityKey { get; }
        FileStorageRecordLocation DefaultClientUploadLocation { get; }

        void LocalOnly_UploadToStorage(ContentFileStorageLocation storageLocation, string consumableUploadLocalFile);
        string LocalOnly_DownloadFromStorage(ContentFileStorageLocation storageLocation);
        string Remote_UploadToStorage(ContentFileStorageLocation storageLocation);
        string Remote_DownloadFromStorage(ContentFileStorageLocation storageLocation);
        TransferClient CreateTransferClient();
    }

    /// <summary>
    /// Both methods take the capability to use, a storage location and a transfer ticket, and they
    /// return TransferDetails. Only the upload takes a local file path.
    /// </summary>
    public interface ITransferProvider
    {
        TransferDetails UploadFile(ITransferCapability storageCapability, ContentFileStorageLocation storageLocation, StorageTransferTicket transferTicket, string uploadFile);
        TransferDetails DownloadFile(ITransferCapability storageCapability, ContentFileStorageLocation storageLocation, StorageTransferTicket transferTickets);
    }

    /// <summary>
    /// Captures user activity during a session. AttachToSession supplies the session lookup, the
    /// active connection and the upload manager, and DetachFromSession ends the attachment.
    /// AudioRecordingEnabled can only be set, not read.
    /// </summary>
    public interface IUserMonitoringSystem : ISessionTimeUpdateSystemClient, IDisposable
    {
        string DefaultCategory { get; }
        FileType DefaultFileType { get; }
        bool AudioRecordingEnabled { set; }

        void AttachToSession(ISessionStateLookup session_info, IActiveSessionConnection user_session, IUploadManager submission_manager);
        void DetachFromSession();
        void Request(UserMonitoringDetails details);
        void Request(UserMonitorRequest request);
        void ForceFinishOfItemCapture();
        void HandleIncomingScenarioInject(ScenarioEvent inject);
        void HandleSessionPaused();
        void HandleSessionResumed();
        void HandleSessionInterrupted();
    }

    public interface IClientSystemCacheManager
    {
        string[] GetScenarioCategoryList();
        void ClearCache();
        double GetDurationOfContentId(string contentId);
    }

    /// <summary>
    /// Besides inheriting IClientServices, this interface also exposes ClientServices as a
    /// property, next to many manager properties.
    /// </summary>
    public interface IClientSystem : ICommandManager, IClientServices, IUserDetailsSource, IUserDetailsEventSource, IScenarioWebStore, IReconnectibleClient
    {
        IClientModel ClientModel { get; }
        IClientServices ClientServices { get; }
        IScriptingFactory ScriptingFactory { get; }
        IClientSideSimulationModel CurrentSimulation { get; }
        IClientGroupCommunicationManager ClientGroupCommunicationManager { get; }
        IUploadManager UploadManager { get; }
        IBlueBoxSystem BlueBoxSystem { get; }
        IAudioManager AudioManager { get; }
        IVideoConferencingManager VideoConferencingManager { get; }
        IDownloadManager DownloadManager { get; }
        IFacilitatorControlsPresenter FacilitatorControlsPresenter { get; }
        string CurrentLogin { get; }
        bool IsSingleUserStandalone { get; }

        void ShutdownAndCleanupBeforeExit();
        /// <summary>
        /// The password arrives as a VolatileEncryptedString, not a plain string.
        /// </summary>
        void AttemptLogin(string username, VolatileEncryptedString password);
        void LogoutCurrentUser();
        CompanyConfig GetCompanyConfig();

        IPluginGroup PluginGroup { get; }
        ReportingFactory ReportingFactory { get; }
        /// <summary>
        /// Follows the .NET SyncRoot convention of an object that callers lock on to coordinate
        /// access.
        /// </summary>
        object SyncRoot { get; }
        ConnectionStatus ConnectionStatus { get; }
        DateTime EstimatedServerSystemClockTimeUtc { get; }

        /// <summary>
        /// A new session is created from a description and a scenario key, while resuming and
        /// connecting take a numeric session id.
        /// </summary>
        void CreateNewSession(string description, ScenarioKey scenarioKey);
        void ResumeSession(int sessionId);
        void ConnectToSession(int session_id);
        void DisconnectFromCurrentSession();
        /// <summary>
        /// One overload takes a server info object. The other takes a friendly address and a
        /// callback that receives status message text as the connection proceeds.
        /// </summary>
        void ConnectToServerServices(IServerInfoWCF serverInfo);
        void ConnectToServerServices(string friendlyServerAddress, Action<string> statusMessageChanged);

        event NewPhotoReceivedHandler OnNewPhotoReceived;
        event Action<ServerConnectionFailureType> OnConnectionFailed;
        event Action OnLoggedInUserChanged;
        event OnConnectionStatusChangedEventHandler OnConnectionStatusChanged;
        event OnNewRemoteDeviceDetectedHandler OnNewRemoteDeviceDetected;
        event OnRemoteDeviceAuthorizationChangedHandler OnRemoteDeviceAuthorizationChanged;
        event Action<SessionEventArgs[]> OnSessionEvent;
        event Action<Type> OnReconnectedToService;

        void HandleServerConnectionFailure(ServerConnectionFailureType failureType);
        void HandleDeviceAuthorizationRequested(string deviceId, string deviceName);
        DeviceAuthenticationStatus GetRemoteDeviceAuthorizationStatus(string deviceId);
        RemoteDeviceState GetRemoteDeviceState(string deviceId);

        IEnumerable<string> RemoteDevicesIds { get; }
        ISkypeManager SkypeManager { get; }
        byte[] ServerSecurityKey { get; }
        IPackageManager PackageManager { get; }
        IUsergroupMembershipCache UsergroupMembershipCache { get; }
        WCFProxyFactory<ICloudManagementConsumerService> CloudManagementConsumerService { get; }
        bool IsConnectingToSession { get; }
        SessionConnectionStatus ConnectionStatusDetails { get; }
        IActiveSessionConnection ActiveSessionConnection { get; }
        IClientSystemCacheManager CacheManager { get; }
        StartUpErrorData StartUpError { get; set; }

        void RegisterExternalSystemUsername(string externalSystemId, string externalSystemUsername);
        void UnregisterExternalSystemUsername(string externalSystemId);
        void UpdateScenarioDetailsInScenarioListCache(ScenarioDetails scenarioDetails);

        event Action<object, UsersChangedEventArgs> OnUserDetailsChanged;
        event Action<object, ScenariosChangedEventArgs> OnScenariosChanged;
        event Action<ScenarioDuplicationResult> OnScenarioDuplicationFinished;
        event Action<ScenarioPermissionChangedEventArgs> OnScenarioPermissionChanged;
        event Action OnSessionConnected;
        event Action<string> OnSessionConnectionFailed;
        event Action<string> OnSessionConnectionStatusMessageChanged;
        event Action OnSessionConnectionStatusChanged;
        event Action OnStorageQuotaChanged;
        event Action OnUserQuotaChanged;
        event Action OnScenarioQuotaChanged;

        void AbortSessionConnection();
        /// <summary>
        /// All three out values are in bytes: used, free and maximum storage quota.
        /// </summary>
        void GetStorageQuota(out long usedStorageQuotaInBytes, out long freeStorageQuotaInBytes, out long maxStorageQuotaInBytes);
        int GetScenarioQuotaCurrent();
        TransferClient CreateTransferClient();
        IPAddress GetServerIPAddress();
        string GetServerProfileName();
        void NotifySafeTimeForDiskSpaceRecalculation();
        void NotifyUserRequestedRetryFailedUploads();
    }
}
