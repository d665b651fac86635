/*
 * Declares the client-side model of a running exercise as one interface that client components can
 * hold. Through its inherited interfaces the same object answers session-state and display-name
 * lookups, and it also takes active-session callbacks and reconnection, so incoming session
 * traffic and the state that readers query meet in one object. Changes are pushed out through the
 * many events: some use EventHandler with their own argument type, some use custom delegates, and
 * some use a plain Action. Current values are read through properties covering the scenario,
 * roles, locations, connected users, this user's own login and role, and the communication
 * managers. A few settable properties, such as TimeStalled for playback and the scriptable arena,
 * let outside systems attach themselves or set flags on the model.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using R3.Avalanche.Client;
using R3.Avalanche.Core;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Client-side representation of the exercise and all its behaviours
    /// </summary>
    public interface IClientSideSimulationModel :
        ISessionStateLookup,
        IActiveSessionListener,
        IReconnectibleClient,
        IDisplayNameLookup
    {
        /// <summary>
        /// OnSimVarUpdates and OnSimVarValuesChanged take different argument types,
        /// SimVarUpdateArgs and SimVarValueUpdateArgs, so a listener must subscribe to the one
        /// whose arguments it reads.
        /// </summary>
        event EventHandler<SimVarUpdateArgs> OnSimVarUpdates;
        event ChannelSubscriptionUpdateHandler OnChannelSubscriptionUpdate;
        event EventHandler<SimVarValueUpdateArgs> OnSimVarValuesChanged;
        event EventHandler<SessionStateUpdateArgs> OnSessionStateChanged;
        event EventHandler<EnrolmentsUpdateArgs> OnEnrolmentsChanged;
        event EventHandler<StatusDisplayRequestArgs> OnStatusDisplayRequest;
        event EventHandler<LocationChangedArgs> OnMyLocationChanged;
        event EventHandler<UsersConnectedChangeArgs> OnConnectedUsersChanged;
        event EventHandler<GiftRepositoryEventArgs> OnGiftRepositoryChanged;
        event EventHandler<OpinionListUpdateArgs> OnOpinionListChanged;
        event EventHandler<WhiteboardPoolEventArgs> OnWhiteboardPoolChanged;
        event EventHandler<WhiteboardObserversEventArgs> OnWhiteboardObserversChanged;
        event EventHandler OnInjectPlaybackMonitoringChanged;
        event EventHandler OnMostRecentInjectChanged;
        event EventHandler OnContactBookChanged;
        event EventHandler OnSessionClosed;
        event EventHandler OnSessionUploadBegins;
        event TransferProgressHandler  OnUploadProgressReceived;
        event EventHandler OnItemUploadComplete;
        event EventHandler OnAllMyUploadsComplete;
        event EventHandler OnSessionInterrupted;
        event EventHandler OnSessionInjectsReplayed;
        event EventHandler OnSessionConnectionFailure;
        event SessionEventHandler SessionEventReceived;
        event EventHandler<BoolEventArgs> OnPauseChanged;
        event Action OnContentCachingProgressUpdate;
        
        /// <summary>
        /// Exposed so callers can lock on the same object the implementation uses; which members it
        /// guards is left to the implementation.
        /// </summary>
        object SyncRoot { get; }
        DateTime EstimatedServerSystemClockTime { get; }
        ISimScriptableClientArena ScriptableArena { get; set; }
        ISimulationPresentationSystem PresentationSystem { get; set; }
        IClientNetworkInterface ClientNetwork { get; }
        IUploadManager UploadManager { get; }
        IUserMonitoringSystem UserMonitoringSystem { get; set; }
        IMessagingConferencingManager MessagingConferencingManager { get; }
        IActiveSessionConnection ActiveSessionConnection { get; }
        bool TimeStalled { get; set; }      // For the playback system to indicate if the time is not being updated
        ExerciseEndingProximity EndingProximity { get; }
        GiftRepository GiftRepository { get; }
        ObservationHistory ObservationHistory { get; }
        IReadOnlyContactBook ContactBook { get; }
        ConnectedUsersInfo ConnectedUsers { get; }
        IEnumerable<string> ConnectedUserLogins { get; }
        bool GroupMode { get; }
        /// <summary>
        /// Values are typed object, so each reader casts to the type it expects for that variable
        /// name. The property returns a Dictionary rather than a read-only view, so callers can
        /// change its entries.
        /// </summary>
        Dictionary<string, object> SimVarStates { get; }
        ScenarioDetails ScenarioDetails { get; }
        ILocationList LocationsInvolved { get; }
        IRoleList RolesAvailable { get; }
        IRoleList RolesInvolved { get; }
        IScenarioFeatureList<RadioChannelSummary> RadioChannelsInvolved { get; }
        IRoleAssignments RoleAssignments { get; }
        bool FacilitatorMode { get; }
        ScenarioPlayMode ScenarioPlayMode { get; }
        LocationSummary MyLocation { get; }
        string MyRoleTitle { get; }
        Guid MyRoleId { get; }
        RoleType MyRoleType { get; }
        string MyLogin { get; }
        Guid ParentRoleId { get; }
        string ParentRoleLogin { get; }
        string SessionDescription { get; }
        IInjectPlaybackMonitor InjectPlaybackMonitor { get; }
        bool CanLeaveWithoutConfirmation { get; }
        bool IsPerformingRejoinSetup { get; set; }
        IPhoneHandsetModel PhoneHandset { get; }
        IRadioModel Radio { get; }
        bool IsPaused { get; }
        bool IsWelcomingAwaitingStart { get; }
        ScenarioEvent MostRecentInject { get; }
        bool IsVariableVisible(string varName);
        /// <summary>
        /// Paired with UnRegisterTimeUpdateHandler, which takes the same client instance to stop
        /// its time updates.
        /// </summary>
        void RegisterTimeUpdateHandler(ISessionTimeUpdateSystemClient client);
        void UnRegisterTimeUpdateHandler(ISessionTimeUpdateSystemClient client);
        void AnticipateIncomingSessionPausedEvent();
        bool AreAllConnectedUsersEnrolled();
        string[] RoleTitlesOccupied { get; }
        string FacilitatorLogin { get; }
        Set<string> VideoSources { get; }
        WhiteboardPool WhiteboardPool { get; }
        RealPersonContact GetContactFromLogin(string login);
        /// <summary>
        /// The result and any exception from starting an app arrive in one call, so the success and
        /// failure of a start are reported through the same method.
        /// </summary>
        void HandleStartAppResultAvailable(string appName, Apps.StartAppResult appStartResult, Exception exceptionOnStarting);

        event NewPhotoReceivedHandler OnNewPhotoReceived;

        IVideoConferencingManager VideoConferencingManager { get; }

        ISkypeManager SkypeManager { get; }

        bool WillPlayNextInjectAutomatically { get; set; }

        event Action<ScenarioEvent> OnUserMonitoringCheckPoint;

        PlayerSettings PlayerSettings { get; }
        ScenarioType ScenarioType { get; }
        ObjectSynchronization.SharedObjectLocalRepository SharedObjects { get; }
        AsyncVariable<ExerciseState> ExerciseState { get; }
        Plugin.IPhoneController PhoneController { get; }
        bool IsRunning { get; }
        Whiteboard.WhiteboardController WhiteboardController { get; }
        string CurrentTabletopSpotlightLogin { get; }
        string[] LoginsSupportingVideoConferencing { get; }
        string[] ConnectedUsersSupportingVideoConferencing { get; }
        IConferencingSelectionController ConferenceSelectionController { get; }

        /// <summary>
        /// Uses a plain Action whose only argument is the LookaheadInfo, unlike the EventHandler
        /// events above, so handlers receive no sender.
        /// </summary>
        event Action<LookaheadInfo> OnLookaheadInfoUpdated;
    }
}
