namespace R3.Avalanche.Types
{
    /// <summary>
    /// Numbered by position from CommenceEnrolments = 0; inserting a member shifts every later
    /// value, so new ones belong at the end.
    /// </summary>
    public enum SessionEventType
    {
        CommenceEnrolments,

        EnrolmentChanged,

        EndEnrolment,

        UsersConnected,

        UsersDisconnected,

        ResumeStart,

        TimeUpdate,

        ScenarioTimewarp,

        ScenarioEvent,

        ScenarioEnded,

        TrainerSubmit,

        /// <summary>
        /// Periodically collected user interaction data.
        /// </summary>
        AppInteraction,

        UserSubmission,

        UserGiftSent,

        SimArenaUpdated,

        /// <summary>
        /// Specified user processing was involved in the moving of a role or the whole team
        /// to a new location. The data property returns a string value of the location id
        /// relocated to.
        /// </summary>
        PeopleRelocated,

        /// <summary>
        /// VariablesAdded and VariablesChanged share names with VariableManagerEventType members
        /// but are separate values of a different enum.
        /// </summary>
        VariablesAdded,

        VariablesChanged,

        /// <summary>
        /// Occurs when the list of robots has been changed. Specified that a robot has been added or removed.
        /// </summary>
        RobotsChanged,

        /// <summary>
        /// Occurs for a session info change, not specific to any user, and not initiated by the user.
        /// </summary>
        SessionStart,

        /// <summary>
        /// Occurs for a session info change, not specific to any user, initiated by the user.
        /// </summary>
        SessionPause,

        /// <summary>
        /// Occurs for a session info change, not specific to any user, initiated by the user.
        /// </summary>
        SessionUnpause,

        /// <summary>
        /// Occurs for a session info change, not specific to any user, initiated by the user.
        /// </summary>
        SessionFastForward,

        /// <summary>
        /// Occurs when the session is interrupted yet is to be resumable later.
        /// </summary>
        SessionInterrupted,

        /// <summary>
        /// Occurs when the session is about to be closed.
        /// </summary>
        SessionCloseWarning,

        /// <summary>
        /// SessionEnded, SessionUploading and SessionClosed follow SessionCloseWarning only in
        /// declaration order; the enum itself says nothing about timing.
        /// </summary>
        SessionEnded,

        SessionUploading,

        SessionClosed,

        ResumeAbsenteeUpdate,

        SessionRejoined,

        /// <summary>
        /// This type of event just triggers the Gift Animation in the player.
        /// </summary>
        GiftInteraction,

        SessionRewind,

        /// <summary>
        /// Occurs when the shared setting of audio conferencing option has changed.
        /// </summary>
        AudioConferencingOptionChanged,

        /// <summary>
        /// Occurs when the set of radio channels claimed by any participant is changed.
        /// </summary>
        RadioChannelClaimChanged,

        InstantMessageSent,

        SessionInjectsReplayed,
    }
}
