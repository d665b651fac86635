using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using R3.Avalanche.Apps;
using R3.Avalanche.Client;
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.Timeline;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The Active Session Connection represents the core class over which an Arena session's state can be
    /// manipulated. The interface will, in many cases be broken out into facets that can be used independently
    /// of the core class. In the meantime, the class lists all available functionality for obtaining and changing
    /// the state in all aspects of a 'simulation'
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Structured organisationally.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-evident usage.")]
    public interface IActiveSessionConnection :
        ISimArenaWCF, ISimVariableManagement, ILocationManagement, IRobotManagement,
        IRadioChannelManager, ICameraSourceManagement, IOpinionListManagement,
        IWhiteboardManagement, ICommunicationsManagement, IReconnectibleService, IDisposable
    {
        string OwnerLogin { get; }

        /// <summary>
        /// An int here, but IReportDataProvider.SessionId is a string; convert before comparing
        /// them.
        /// </summary>
        int SessionId { get; }

        /// <summary>
        /// SessionOwnerId and OwnerLogin are separate members, so do not assume they hold the same
        /// text.
        /// </summary>
        string SessionOwnerId { get; }

        void SubmitUserEvent(IUserSubmission submission);

        void UpdateUserEvent(IUserSubmission submission);

        void SubmitDelayedInject(ScenarioEvent inject);

        void LogParticipantWarning(SimulationWarning warning);

        void SendEmailToUsers(EmailData email);

        void SendVoiceMessageToUsers(string[] realRecipients, string[] fakeRecipients, VoiceMessageData voiceMessage);

        void SendTextMessageToUsers(string[] recipients, TextMessageData textMessage);

        void SendInstantMessage(InstantMessageDetails message);

        AsyncVariable<IAppServerManagerWCF> AppServerManager { get; }

        AppServerManagerListener AppServerManagerCallback { get; }

        InitialSessionState InitialSessionDetails { get; }

        IClientSystem OwnerClientSystem { get; }

        WCFServiceReference SharedObjectMasterRepositoryReference { get; }

        ScenarioDetails GetScenarioDetailsForCurrentSession();

        SessionDetails GetSessionDetails();



        ParticipantList GetPeopleInvolved();

        RoleAssignments GetRoleAssignments();

        void AddParticipant(string participantLogin);

        void RemoveParticipant(string participantLogin);

        void AssignPersonToRole(string person, string roleTitle);

        void UnassignPersonFromRole(string person, string roleTitle);

        /// <summary>
        /// Check the result for Success, because several failure values exist, for example
        /// FailTooSoonSinceLastFastForward.
        /// </summary>
        FastForwardResult FacilitatorFastForwardToNextEvent();

        FastForwardResult FacilitatorReplayCurrentEvents();

        RewindResult FacilitatorRewind();

        /// <summary>
        /// The time is a double in seconds, so 90.5 means one minute and thirty and a half seconds.
        /// </summary>
        void FacilitatorRequestMoveLookaheadEvent(
            string executorId, Guid uniqueItemId, double newTimeInSeconds);

        void FacilitatorRequestDuplicateLookaheadEvent(
            string executorId, Guid uniqueItemId, double newTime);

        /// <summary>
        /// Applies one enabled state to every listed id in a single request.
        /// </summary>
        void FacilitatorRequestChangeItemsEnabledState(
            string executorId, Guid[] uniqueItemIds, bool newEnabledState);

        void NotifyUserDeparting();
     
        /// <summary>
        /// Events arrive in batches as an array, so handlers must process every element.
        /// </summary>
        event Action<SessionEventArgs[]> OnSessionEvent;

        event Action OnReconnectedToSession;

        void SetRequiredClientServices(ISessionStateLookup currentSimulation);

        /// <summary>
        /// A false result means the claim was not granted. Release the channel by the same id.
        /// </summary>
        bool ClaimRadioChannel(string channelId);

        void ReleaseRadioChannel(string channelId);

        ScenarioEvent GetMostRecentInjectForUser(string login);

        AudioConferenceVariety GetAudioConferencingOption();

        void SetAudioConferencingOption(AudioConferenceVariety audioConferenceVariety);

        void PauseSession();

        void UnpauseSession();

        void NotifyUserReadyToStart();

        /// <summary>
        /// Both resume and rejoin return the current SimArenaState through an out parameter, so the
        /// caller gets the state in the same call.
        /// </summary>
        void NotifyUserReadyToResume(out SimArenaState state);

        void RejoinSession(out SimArenaState state);

        void ForceSessionClose(string endExerciseDescription);

        void ForceResumeSession();

        void VoidSession();

        void FinishEnrolments();

        void CommenceSessionClosing();

        void InterruptSession();

        event Action OnSessionDisappeared; 
    }

    /// <summary>
    /// The Active Session Proxy is a proxy object that represents a delegate for 
    /// connections to a single (real) Active Session Container. Because clients are
    /// likely to be external to the server, and interface through WCF endpoints,
    /// any proxy instances are serializable and "live" objects
    /// </summary>
    public interface IActiveSessionProxy :
        IActiveSessionWCFDuplex, IActiveSessionWCF, IReconnectibleService, IPingableService
    {
        /// <summary>
        /// The container created by the parent when this proxy was generated
        /// </summary>
        IActiveSessionContainer Container { get; }

        /// <summary>
        /// The user details of all "connected" users in the 'active' session
        /// </summary>
        ConnectedUserInfo[] ConnectedUsers { get; }

        IAppServerManager AppServerManager { get; }

        ISimArena SimArena { get; }
    }

    /// <summary>
    /// Defines a class which contains, references and otherwise manages the
    /// state of an active session within a server process
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-evidently usage.")]
    public interface IActiveSessionContainer
    {
        /// <summary>
        /// The container's Session is the proxy, and IActiveSessionProxy.Container points back to
        /// the container, so the two reference each other.
        /// </summary>
        IActiveSessionProxy Session { get; }

        void Shutdown();

        void LogCloudEvent(string description);
    }

    /// <summary>
    /// Slave interface to the session proxy that manages the special FAILURE case, where
    /// the proxy is unable to receive messages from the hosting session service layer
    /// </summary>
    [ServiceContract]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Self-evidently usage.")]
    public interface IActiveSessionListener : IReconnectibleClient
    {
        /// <summary>
        /// One-way, so the sender does not wait for a reply and faults inside the handler are not
        /// returned to it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void HandleSessionEvent(SessionEventArgs[] args);
    }

}
