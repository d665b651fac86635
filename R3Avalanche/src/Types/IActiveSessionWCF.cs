/*
 * Declares the WCF service contract for querying and controlling one running session. Callers can
 * read the session's id, state, elapsed session time, scenario clock and details, and call
 * operations covering participants and roles, radio channels, user submissions, messaging,
 * pausing, fast-forward, replay and rewind, lookahead edits, and closing or voiding the session.
 * Many operations take the acting user's login as their first argument. Each property getter
 * marked OperationContract is a separate service operation, so a proxy makes one round trip for
 * every property read.
 */
using System;
using System.ServiceModel;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
    [ServiceContract]
    public interface IActiveSessionWCF
    {
        /// <summary>
        /// WCF names an operation on a property getter after its accessor, so this one is exposed
        /// as get_SessionId, and the getters below follow the same pattern.
        /// </summary>
        int SessionId { [OperationContract] get; }

        SessionState SessionState { [OperationContract] get; }
        

        TimeSpan SessionTime { [OperationContract] get; }

        DateTime ScenarioTime { [OperationContract] get; }

        ScenarioDetails ScenarioDetails { [OperationContract] get; }

        bool ShouldRemainActive { [OperationContract] get; }

        [OperationContract]
        ParticipantList GetPeopleInvolved();

        [OperationContract]
        UserInfo GetUserInfo(string login);

        [OperationContract]
        SessionDetails GetSessionDetails();

        [OperationContract]
        IRoleList GetRolesInvolved();

        [OperationContract]
        ScenarioEvent GetMostRecentInjectForUser(string login, string targetUser);

        [OperationContract]
        void SetAudioConferencingVariety(AudioConferenceVariety value);

        [OperationContract]
        AudioConferenceVariety GetAudioConferencingVariety();

        [OperationContract]
        bool ClaimRadioChannel(string login, string channelId);

        [OperationContract]
        void ReleaseRadioChannel(string login, string id);
        
        [OperationContract]
        void SubmitUserEvent(string login, IUserSubmission[] submission);

        [OperationContract]
        void UpdateUserEvent(string login, IUserSubmission[] submission);

        [OperationContract]
        void LogSimulationWarning(string login, SimulationWarning warning);

        [OperationContract]
        void SendEmailToUsers(string login, EmailData email);

        [OperationContract]
        void SendInstantMessage(string login, InstantMessageDetails message);

        /// <summary>
        /// Recipients arrive as two separate arrays, real_recipients and fake_recipients, passed
        /// alongside the voice message payload.
        /// </summary>
        [OperationContract]
        void SendVoiceMessageToUsers(string login, string[] real_recipients, string[] fake_recipients, VoiceMessageData message);
        
        [OperationContract]
        void SendTextMessageToUsers(string login, string[] recipients, TextMessageData message);
        
        [OperationContract]
        void PauseSession(string login);

        [OperationContract]
        void UnpauseSession(string login);

        /// <summary>
        /// Returns FastForwardResult, the same type that ReplayCurrentEvents returns.
        /// </summary>
        [OperationContract]
        FastForwardResult FastForwardToNextEvent(string login);

        [OperationContract]
        FastForwardResult ReplayCurrentEvents(string login);

        [OperationContract]
        RewindResult Rewind(string login);

        /// <summary>
        /// The lookahead item is addressed by both a string id and a Guid itemId, and seconds is a
        /// double, so fractional offsets can be passed.
        /// </summary>
        [OperationContract]
        void RequestMoveLookaheadEvent(string login, string id, Guid itemId, double seconds);

        [OperationContract]
        void FacilitatorRequestDuplicateLookaheadEvent(string login, string id, Guid itemId, double time);

        [OperationContract]
        void FacilitatorRequestChangeItemsEnabledState(string login, string id, Guid[] itemIds, bool newEnabledState);

        /// <summary>
        /// Marked one-way, so the proxy returns once the message is sent, receives no reply, and is
        /// not told if the service throws.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void NotifyUserDeparting(string login);

        [OperationContract]
        void AddParticipant(string participant_login);

        /// <summary>
        /// Unlike AddParticipant, this is one-way, so the caller cannot learn whether the removal
        /// succeeded.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RemoveParticipant(string participant_login);

        [OperationContract]
        void AssignPersonToRole(string person, string role_title);

        [OperationContract]
        void UnassignPersonFromRole(string person, string role_title);

        [OperationContract]
        void NotifyUserReadyToStart(string login);

        /// <summary>
        /// Unlike NotifyUserReadyToStart, which returns void, this returns a response object to the
        /// caller.
        /// </summary>
        [OperationContract]
        NotifyUserReadyToResumeResponse NotifyUserReadyToResume(string login);

        [OperationContract]
        void CommenceSessionClosing(string login);

        [OperationContract]
        void FinishEnrolments(string login);

        [OperationContract]
        RejoinSessionResponse RejoinSession(string login);

        [OperationContract]
        void InterruptSession(string login);

        [OperationContract]
        void ForceResumeSession(string user);

        /// <summary>
        /// One-way, so the caller gets no confirmation that the session was voided.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void VoidSession();

        [OperationContract]
        void UpdateSessionCaption(string caption);

        /// <summary>
        /// One-way, so the call returns without waiting for the cache update to run.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void TriggerCacheUpdate();

        [OperationContract]
        void ForceSessionClose(string login, string description);

        [OperationContract]
        void HandleNewHistoryItem(HistoryItemDetails historyItem);

        [OperationContract]
        void HandleUserDisconnected(string login);

        /// <summary>
        /// The two shutdown calls here are both one-way, so neither blocks its caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void AbortSessionForShutdown();

        [OperationContract(IsOneWay = true)]
        void RequestShutdown();

        /// <summary>
        /// Returns an AttachToSessionResponse to the connecting login rather than void.
        /// </summary>
        [OperationContract]
        AttachToSessionResponse ConnectToSession(string login);

        [OperationContract]
        RoleAssignments GetRoleAssignments();
    }
}
