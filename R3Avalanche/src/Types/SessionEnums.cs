using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The value a boolean must have to satisfy a condition
    /// </summary>
    public enum BoolCondition
    {
        /// <summary>
        /// EnsureFalse is zero, so an unset BoolCondition requires false and not DontCare.
        /// </summary>
        EnsureFalse,
        EnsureTrue,
        DontCare,

        // The names the scenario store gives the conditions above.
        True = EnsureTrue,
        Unknown = DontCare
    }

    /// <summary>
    /// The caching state of a downloadable item
    /// </summary>
    public enum CachingStatus
    {
        /// <summary>
        /// An unset CachingStatus reads as NotCached, not NotChecked.
        /// </summary>
        NotCached,
        Cached,
        Downloading,
        NotChecked
    }

    /// <summary>
    /// The kind of change to a robot greeting
    /// </summary>
    public enum ChangeRobotGreetingEffectType
    {
        Simple,
        Recorded,
        Conversation
    }

    /// <summary>
    /// The status of a radio channel
    /// </summary>
    [Flags]
    public enum ChannelStatus
    {
        /// <summary>
        /// Flags combine with |, for example Static | Dropouts is 6. Nominal is 0, so test for it
        /// with ==, because HasFlag(Nominal) is always true.
        /// </summary>
        Nominal = 0,
        Hidden = 1,
        Static = 2,
        Dropouts = 4
    }

    /// <summary>
    /// The kind of data sent over the client network
    /// </summary>
    public enum ClientNetworkDataType
    {
        None,
        Phone,
        Radio,
        PhoneQueryResponse,
        CameraConferencingManager,
        AudioConferencingManager
    }

    /// <summary>
    /// Client settings of a session
    /// </summary>
    public enum ClientSessionSetting
    {
        UseSkypeSetting
    }

    /// <summary>
    /// The kind of a comment
    /// </summary>
    public enum CommentType
    {
        Neutral,
        Correct,
        Incorrect,
        Ideas,
        Observation
    }

    /// <summary>
    /// The medium over which a communication is made
    /// </summary>
    public enum CommunicationMedium
    {
        Any,
        Phone,
        Email,
        SMS
    }

    /// <summary>
    /// The mode in which the company service runs
    /// </summary>
    public enum CompanyServiceMode
    {
        Standalone,
        Network,
        Setup
    }

    /// <summary>
    /// The kind of conferencing group
    /// </summary>
    public enum ConferencingGroupType
    {
        Audio,
        Camera,
        Message
    }

    /// <summary>
    /// The kind of content
    /// </summary>
    public enum ContentType
    {
        Audio,
        Video,
        Image,
        PhoneContent,
        ConversationPlan,
        Unknown
    }

    /// <summary>
    /// The position within a conversation
    /// </summary>
    public enum ConversationStatus
    {
        Start,
        Middle,
        End
    }

    /// <summary>
    /// The state of a background task
    /// </summary>
    public enum DaemonTaskState
    {
        Stopped,
        Started
    }

    /// <summary>
    /// Whether an item is shown during debrief
    /// </summary>
    public enum DebriefVisibility
    {
        Always,
        Never
    }

    /// <summary>
    /// The state of authenticating a device
    /// </summary>
    public enum DeviceAuthenticationStatus
    {
        AwaitingUserResponse,
        AccessAuthorized,
        AccessDenied,
        DeviceUnknown
    }

    /// <summary>
    /// The outcome of a facilitator fast forward
    /// </summary>
    [Serializable]
    public enum FastForwardResult
    {
        /// <summary>
        /// Success is not zero, so a default FastForwardResult is FailNextEventTooClose; always
        /// assign the result explicitly.
        /// </summary>
        FailNextEventTooClose,
        Success,
        FailTooSoonSinceLastFastForward,
        FailNoMoreEventsInScenario,
        Unknown
    }

    /// <summary>
    /// Where a stored file is kept
    /// </summary>
    [Serializable]
    public enum FileStorageRecordLocation
    {
        /// <summary>
        /// Serializable, so stored values depend on member order; add new locations at the end.
        /// </summary>
        Local,
        AmazonS3,
        Temporary,

        // The names the database layer gives the locations above.
        LocalFileSystem = Local,
        StrongFileSystem = Local,
        PROFILE_UNDEFINED = Local,
        InMemory = Temporary,

        // The names the launcher gives a download ticket's location: the server's own transfer
        // server (the LocalTransferServer keys), or a content file on S3 (a transfer provider that
        // needs no storage capability).
        Database = Local,
        ContentFile = AmazonS3
    }

    /// <summary>
    /// The kind of a gift message
    /// </summary>
    [Serializable]
    public enum GiftType
    {
        Text,
        Email,
        Voice
    }

    /// <summary>
    /// The kind of an item in the session history
    /// </summary>
    [Serializable]
    public enum HistoryItemType
    {
        /// <summary>
        /// Serializable with positional values, so add new history kinds only at the end.
        /// </summary>
        ScenarioEvent,
        SkippedScenarioEvent,
        UserSubmission,
        UserAppInteraction,
        SimArenaStateLog,
        ApplicationStateLog,
        SimulationWarning
    }
}
