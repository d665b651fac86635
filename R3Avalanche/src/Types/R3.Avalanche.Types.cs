/*
 * Defines the data passed around scenario sessions: a permission record built from allow and deny
 * sets, a protobuf-serialized snapshot of a session's starting state, response holders, read-only
 * event arguments for session events, and a history item shown on a timeline. ScenarioPermissions
 * merges two records with denial taking precedence and checks them against a required set.
 * HistoryItemDetails holds one payload chosen by its type, and derives its timeline captions,
 * icon, row and duration from whichever payload field is set. It is serialized under named keys
 * through a versioning wrapper, and it is copied deeply through CopyStateFrom, which both the copy
 * constructor and Clone use. Only the UserSubmission and DebriefVisibility setters raise
 * OnItemChange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Autofac;
using ProtoBuf;
using R3.Avalanche.Apps;
using R3.Avalanche.Cloud.Addon.CloudObjects;
using R3.Avalanche.Utils;

// Stop R# from complaining about missing XML comments...
// ReSharper disable MissingXmlDoc

namespace R3.Avalanche.Types
{
    [Serializable]
    public class ScenarioPermissions
    {
        /// <summary>
        /// Both sets are readonly references, so their contents can change but the sets themselves
        /// can't be replaced; nothing stops a value from being in both, and SatisfyPermission then
        /// lets Denied win.
        /// </summary>
        public readonly Set<ScenarioPermission> Allowed = new Set<ScenarioPermission>();
        public readonly Set<ScenarioPermission> Denied = new Set<ScenarioPermission>();

        /// <summary>
        /// Uses static object.Equals on each set, so the result depends on how Set compares two
        /// instances, not on this class.
        /// </summary>
        public bool Equals(ScenarioPermissions obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals(obj.Allowed, Allowed) && Equals(obj.Denied, Denied);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check, so an instance of a derived class never equals a
            // ScenarioPermissions.
            if (obj.GetType() != typeof (ScenarioPermissions)) return false;
            return Equals((ScenarioPermissions) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two set hashes by multiplying by 397 and XOR-ing; unchecked lets
                // the multiplication wrap instead of throwing.
                return ((Allowed != null ? Allowed.GetHashCode() : 0)*397) ^
                       (Denied != null ? Denied.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Walks every value of the ScenarioPermission enum. A value denied on either side is moved
        /// to Denied; otherwise a value the other record allows is added to Allowed; values neither
        /// denied nor allowed by the other are left as they were. Example: this Allowed {Play,
        /// Edit}; other Denied {Edit}, Allowed {Review}; the result is Allowed {Play, Review},
        /// Denied {Edit}. A null argument throws NullReferenceException.
        /// </summary>
        public void PerformPermissionJoin(ScenarioPermissions additionalPermission)
        {
            // Perform a JOIN to ensure that if a denial or allowance is
            // specified in additionalPermission, we honour it.
            foreach (ScenarioPermission scenarioPermission in Enum.GetValues(typeof (ScenarioPermission)))
            {
                bool thisPermissionIsDenied = Denied.Contains(scenarioPermission);
                bool otherPermissionIsDenied = additionalPermission.Denied.Contains(scenarioPermission);

                // Denied only grows here, so no later join can lift a denial once it has been
                // recorded.
                if (thisPermissionIsDenied || otherPermissionIsDenied)
                {
                    // Honour the denial!
                    Allowed.Exclude(scenarioPermission);
                    Denied.Include(scenarioPermission);
                }
                else if (additionalPermission.Allowed.Contains(scenarioPermission))
                {
                    // Huh - someone wants this permission, but we haven't denied them
                    // (or if we have, we've been overridden)
                    Allowed.Include(scenarioPermission);
                }
            }
        }

        /// <summary>
        /// Clearing Denied matters because SatisfyPermission checks Denied first; leaving an old
        /// denial would still fail that permission.
        /// </summary>
        public void EnableFullPermission()
        {
            Allowed.Add(ScenarioPermission.Play);
            Allowed.Add(ScenarioPermission.Edit);
            Allowed.Add(ScenarioPermission.Review);
            Denied.Clear();
        }

        public static ScenarioPermissions CreateFullPermissions()
        {
            ScenarioPermissions result = new ScenarioPermissions();
            result.EnableFullPermission();
            return result;
        }

        /// <summary>
        /// A null or empty array gives a record with nothing allowed, which satisfies no request in
        /// SatisfyPermission.
        /// </summary>
        public static ScenarioPermissions CreateWithAllowedPermissions(params ScenarioPermission[] allowed)
        {
            ScenarioPermissions result = new ScenarioPermissions();
            result.Denied.Clear();
            result.Allowed.Clear();
            if (allowed != null)
            {
                foreach (ScenarioPermission scenarioPermission in allowed)
                {
                    result.Allowed.Add(scenarioPermission);
                }
            }
            return result;
        }

        /// <summary>
        /// Determines whether this instance of permissions passes all the tests in the given Set of required
        /// permissions.
        /// ie, does this list of permissions satisfy this Set of required permissions?
        /// </summary>
        public bool SatisfyPermission(Set<ScenarioPermission> permissions)
        {
            // An empty request is treated as unsatisfied rather than trivially met, so callers
            // must name at least one permission.
            if (permissions.Count == 0)
            {
                return false; // We don't know what the hell you're asking about?
            }

            // Every requested value must be absent from Denied and present in Allowed. Example:
            // Allowed {Play, Edit}, Denied {Edit}; a request for {Play} returns true, while {Play,
            // Edit} returns false on reaching Edit.
            foreach (ScenarioPermission required in permissions)
            {
                // This Set well and truly denies the permission required...
                if (Denied.Contains(required))
                {
                    return false;
                }

                // Does This Set at least mention it?
                if (!Allowed.Contains(required))
                {
                    return false;
                }
            }

            // We've passed all the tests in that list - gooooooo us !!
            return true;
        }
    }

    /// <summary>
    /// Marked for both protobuf and binary serialization; the ProtoMember numbers below are wire
    /// tags, so renumbering them breaks reading of data already written.
    /// </summary>
    [ProtoContract]
    [Serializable]
    public class InitialSessionState
    {
        /// <summary>
        /// Gives deserializers a parameterless constructor; it fills empty collections, a disabled
        /// audio conference, zero session time and the current scenario time.
        /// </summary>
        public InitialSessionState() : this(null, null, null, null, null, null, AudioConferenceVariety.Disabled, TimeSpan.Zero, ScenarioUtils.NowAsScenarioTime)
        {
        }

        public InitialSessionState(ConnectedUserInfo[] users,
            RobotSummary[] robots,
            List<string> visibleRobots,
            ParticipantList involved,
            RoleAssignments assignments,
            string myLocationName,
            AudioConferenceVariety audioConferenceVariety,
            TimeSpan sessionTime,
            DateTime scenarioTime)
        {
            // Null collections are replaced with empty ones, so after construction they can be
            // enumerated without null checks; MyLocationName is the only reference that can stay
            // null.
            ConnectedUsers = users ?? new ConnectedUserInfo[0];
            AllRobots = robots ?? new RobotSummary[0];
            VisibleRobots = visibleRobots ?? new List<string>();
            PeopleInvolved = involved ?? new ParticipantList();
            RoleAssignments = assignments ?? new RoleAssignments();
            MyLocationName = myLocationName;
            AudioConferenceVariety = audioConferenceVariety;
            SessionTime = sessionTime;
            ScenarioTime = scenarioTime;
        }

        [ProtoMember(1)]
        public ConnectedUserInfo[] ConnectedUsers;

        [ProtoMember(2)]
        public RobotSummary[] AllRobots;

        [ProtoMember(3)]
        public List<string> VisibleRobots;

        [ProtoMember(4)]
        public ParticipantList PeopleInvolved;

        [ProtoMember(5)]
        public RoleAssignments RoleAssignments;

        [ProtoMember(6)]
        public string MyLocationName;

        [ProtoMember(7)]
        public AudioConferenceVariety AudioConferenceVariety;

        [ProtoMember(8)]
        public TimeSpan SessionTime;

        [ProtoMember(9)]
        public DateTime ScenarioTime;
    }

    [Serializable]
    public class GetUsersInMyGroupsResponse
    {
        public List<UserDetails> VisibleUsers { get; set; }
        public List<GroupDetails> VisibleGroups { get; set; }
    }

    /// <summary>
    /// Returns the session's remote reference together with its session and scenario details in a
    /// single reply.
    /// </summary>
    [Serializable]
    public class ActiveSessionConnectorResponse
    {
        public CloudObjectInfo<IActiveSessionWCF, IActiveSessionListener> SessionReference { get; set; }
        public SessionDetails SessionDetails { get; set; }
        public ScenarioDetails ScenarioDetails { get; set; }
    }

    /// <summary>
    /// Values are stored once in the constructor and exposed read-only; Details may be null.
    /// </summary>
    [Serializable]
    public class SessionEventArgs : EventArgs
    {
        readonly int sessionId;
        readonly SessionEventType eventType;
        readonly SessionEventDetails details;

        public SessionEventArgs
            (int sessionId, SessionEventType eventType, SessionEventDetails details)
        {
            this.sessionId = sessionId;
            this.eventType = eventType;
            this.details = details;
        }

        public int SessionId
        {
            get
            {
                return this.sessionId;
            }
        }
        public SessionEventType EventType
        {
            get
            {
                return this.eventType;
            }
        }
        public SessionEventDetails Details
        {
            get
            {
                return this.details;
            }
        }

        /// <summary>
        /// Convert into readable string.
        /// </summary>
        public override string ToString()
        {
            // Details is formatted through its own ToString, which reports the user, synopsis and
            // number of changed variables.
            return string.Format
                ("SessionId: {0}, EventType: {1}, Details: {2}",
                 this.sessionId, this.EventType, this.details);
        }

    }

    /// <summary>
    /// The constructor stores the given references as they are, so a caller who later changes the
    /// varStates or varChanges dictionaries changes what this object reports.
    /// </summary>
    [Serializable]
    public class SessionEventDetails
    {
        readonly string username;
        readonly string synopsis;
        readonly object data;
        readonly SessionState sessionState;
        readonly TimeSpan sessionTime;
        readonly DateTime scenarioTime;
        readonly bool timeStalled;
        readonly Dictionary<string, object> varStates;
        readonly IDictionary varChanges;

        public SessionEventDetails
            (string username, string synopsis, object data, SessionState sessionState, TimeSpan sessionTime, DateTime scenarioTime, bool timeStalled, Dictionary<string, object> varStates, IDictionary varChanges)
        {
            this.username = username;
            this.synopsis = synopsis;
            this.data = data;
            this.sessionState = sessionState;
            this.sessionTime = sessionTime;
            this.scenarioTime = scenarioTime;
            this.timeStalled = timeStalled;
            this.varStates = varStates;
            this.varChanges = varChanges;
        }

        public string Username
        {
            get
            {
                return this.username;
            }
        }

        /// <summary>
        /// Return a short synopsis of the event.
        /// </summary>
        public string Synopsis
        {
            get
            {
                return this.synopsis;
            }
        }

        public SessionState SessionState
        {
            get
            {
                return this.sessionState;
            }
        }

        public TimeSpan SessionTime
        {
            get
            {
                return this.sessionTime;
            }
        }
        public DateTime ScenarioTime
        {
            get
            {
                return this.scenarioTime;
            }
        }
        public bool TimeStalled
        {
            get
            {
                return this.timeStalled;
            }
        }
        public Dictionary<string, object> VarStates
        {
            get
            {
                return this.varStates;
            }
        }
        public IDictionary VarChanges
        {
            get
            {
                return this.varChanges;
            }
        }

        /// <summary>
        /// An arbitrary object that holds more detail about the details/
        /// variables send back from the scenario
        /// eg, an  AppInteraction.UserInteractionArgs object when someone takes an action
        /// in an app, like firing a BDA's weapon
        /// </summary>
        public object Data
        {
            get { return this.data; }
        }

        /// <summary>
        /// Convert into readable string.
        /// </summary>
        public override string ToString()
        {
            // A null varChanges is reported as zero changes rather than throwing.
            int changeCount = this.varChanges != null ? this.varChanges.Count : 0;
            return string.Format
                ("User [{0}] Synopsis \'{1}\' Changes {2} variables",
                 this.username, this.synopsis, changeCount);
        }

    }

    /// <summary>
    /// One entry in a session's history; Type decides which payload field counts, though several
    /// getters below fall through the payload fields in a fixed order instead.
    /// </summary>
    [Serializable]
    public class HistoryItemDetails : ITimelineItem, IGuiEditableItem, IGuiViewableItem, ISerializable, IDebriefVisibilityProvider
    {
        private Guid uniqueId;
        private HistoryItemType type;
        private SessionState sessionState;
        private TimeSpan sessionTime;
        private ScenarioEvent eventDetails;
        private IUserSubmission userSubmission;
        private IAppInteraction appInteraction;
        private string synopsis;
        private ISimArenaStateLog arenaStateLog;
        private InfoTreeNodeCollection appServerState;
        private SimulationWarning simulationWarning;
        private DebriefVisibility debriefVisibility;
        private TrackReference track;
        private List<TrackReference> arrowsTo;
        private bool isCreatedAfterScenario;

        /// <summary>
        /// Raised only when UserSubmission is set or DebriefVisibility actually changes; other
        /// setters change state silently.
        /// </summary>
        public event Action<ITimelineItem, TimelineItemChangeType> OnItemChange;

        private void fireItemChanged(TimelineItemChangeType changeType)
        {
            // Guards against raising the event with no subscribers.
            if (OnItemChange != null)
                OnItemChange(this, changeType);
        }

        /// <summary>
        /// Each new item gets a fresh Guid; createdAfterScenario decides whether TimeInSeconds may
        /// be set and whether the item is deletable.
        /// </summary>
        public HistoryItemDetails(HistoryItemType type, TimeSpan sessionTime, bool createdAfterScenario = false)
        {
            uniqueId = Guid.NewGuid();
            this.type = type;
            this.sessionTime = sessionTime;
            isCreatedAfterScenario = createdAfterScenario;
        }

        /// <summary>
        /// Delegates to CopyStateFrom, so the copy keeps the source's uniqueId as well as deep
        /// copies of most payloads.
        /// </summary>
        public HistoryItemDetails(HistoryItemDetails reference)
        {
            CopyStateFrom(reference);
        }

        /// <summary>
        /// Reads through the Versioning wrapper using the same key names GetObjectData writes. The
        /// last two keys are read with the values Always and false passed as defaults.
        /// </summary>
        protected HistoryItemDetails(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (HistoryItemDetails));
            
            // The Guid is stored as a string and parsed back here.
            uniqueId = new Guid(info.GetString("HistoryItemDetails_uniqueId"));
            type = (HistoryItemType) info.GetValue("HistoryItemDetails_type", typeof (HistoryItemType));
            sessionState = (SessionState) info.GetValue("HistoryItemDetails_sessionState", typeof (SessionState));
            sessionTime = (TimeSpan) info.GetValue("HistoryItemDetails_sessionTime", typeof (TimeSpan));
            eventDetails = (ScenarioEvent) info.GetValue("HistoryItemDetails_eventDetails", typeof (ScenarioEvent));
            userSubmission = (IUserSubmission) info.GetValue("HistoryItemDetails_userSubmission", typeof(IUserSubmission));
            synopsis = info.GetString("HistoryItemDetails_synopsis");
            arenaStateLog = (ISimArenaStateLog) info.GetValue("HistoryItemDetails_arenaStateLog", typeof (ISimArenaStateLog));
            appServerState = (InfoTreeNodeCollection)info.GetValue("HistoryItemDetails_appServerState", typeof(InfoTreeNodeCollection));
            simulationWarning = (SimulationWarning)info.GetValue("HistoryItemDetails_simulationWarning", typeof (SimulationWarning));
            track = (TrackReference) info.GetValue("HistoryItemDetails_track", typeof (TrackReference));
            arrowsTo = (List<TrackReference>) info.GetValue("HistoryItemDetails_arrowsTo", typeof (List<TrackReference>));
            // HistoryItemDetails_duration is now deprecated...
            appInteraction = (IAppInteraction) info.GetValue("HistoryItemDetails_appInteraction", typeof (IAppInteraction));
            debriefVisibility = (DebriefVisibility) info.GetValue("HistoryItemDetails_debriefVisibility", typeof (DebriefVisibility), DebriefVisibility.Always);
            isCreatedAfterScenario = info.GetBoolean("HistoryItemDetails_isCreatedAfterScenario", false);
        }
        
        /// <summary>
        /// Each key written here must match the key read in the deserialization constructor;
        /// renaming either side stops saved items from loading that field. OnItemChange subscribers
        /// are not written.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (HistoryItemDetails));

            info.AddValue("HistoryItemDetails_uniqueId", uniqueId.ToString());
            info.AddValue("HistoryItemDetails_type", type);
            info.AddValue("HistoryItemDetails_sessionState", sessionState);
            info.AddValue("HistoryItemDetails_sessionTime", sessionTime);
            info.AddValue("HistoryItemDetails_eventDetails", eventDetails);
            info.AddValue("HistoryItemDetails_userSubmission", userSubmission);
            info.AddValue("HistoryItemDetails_synopsis", synopsis);
            info.AddValue("HistoryItemDetails_arenaStateLog", arenaStateLog);
            info.AddValue("HistoryItemDetails_appServerState", appServerState);
            info.AddValue("HistoryItemDetails_simulationWarning", simulationWarning);
            info.AddValue("HistoryItemDetails_track", track);
            info.AddValue("HistoryItemDetails_arrowsTo", arrowsTo);
            // HistoryItemDetails_duration is now deprecated...
            info.AddValue("HistoryItemDetails_appInteraction", appInteraction);
            info.AddValue("HistoryItemDetails_debriefVisibility", debriefVisibility);
            info.AddValue("HistoryItemDetails_isCreatedAfterScenario", isCreatedAfterScenario);
        }

        public Guid UniqueId
        {
            get { return uniqueId; }
            set { uniqueId = value; }
        }

        /// <summary>
        /// Reading the id through ITimelineItem works, but setting it that way throws; the public
        /// UniqueId setter above still allows a change.
        /// </summary>
        Guid ITimelineItem.UniqueItemId
        {
            get { return uniqueId; }
            set { throw new NotImplementedException("Should not be setting the unique id on a history item"); }
        }

        public HistoryItemType Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Synopsis
        {
            get { return synopsis; }
            set { synopsis = value; }
        }

        public SessionState SessionState
        {
            get { return sessionState; }
            set { sessionState = value; }
        }

        public TimeSpan SessionTime
        {
            get { return sessionTime; }
            set { sessionTime = value; }
        }

        public ScenarioEvent EventDetails
        {
            get { return eventDetails; }
            set { eventDetails = value; }
        }

        public IUserSubmission UserSubmission
        {
            get { return userSubmission; }
            set
            {
                userSubmission = value;
                fireItemChanged(TimelineItemChangeType.ContentsChanged);
            }
        }

        public IAppInteraction AppInteraction
        {
            get { return appInteraction; }
            set { appInteraction = value; }
        }

        public ISimArenaStateLog ArenaStateLog
        {
            get { return arenaStateLog; }
            set { arenaStateLog = value; }
        }

        public InfoTreeNodeCollection AppServerState
        {
            get { return appServerState; }
            set { appServerState = value; }
        }

        public SimulationWarning SimulationWarning
        {
            get { return simulationWarning; }
            set { simulationWarning = value; }
        }

        #region Fields / Properties Required for IGuiEditableItem (and IGuiViewableItem) Interface
        /// <summary>
        /// Shows the synopsis as inline text; the setter ignores its value, matching
        /// IsInlineTextEditable being false.
        /// </summary>
        public string InlineText
        {
            get { return synopsis; }
            set { }
        }

        public bool IsInlineTextEditable
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// For a ScenarioEvent item this reads eventDetails and track, and every other branch but
        /// skipped events reads track, so those fields must be set before formatting.
        /// </summary>
        public override string ToString()
        {
            if (type == HistoryItemType.SkippedScenarioEvent)
            {
                return string.Format("Skipped Event: {0}", synopsis);
            }

            if (type == HistoryItemType.ScenarioEvent)
            {
                if (eventDetails.EventType == ScenarioEventType.Timewarp)
                {
                    return string.Format
                        ("{0}: Timewarp: '{1}' (sent to {2} {3})",
                         sessionTime, synopsis, track.ZoneType, track.ZoneTitle);
                }
                return string.Format
                    ("{0}: Scenario Event: '{1}' (sent to {2} {3})",
                     sessionTime, synopsis, track.ZoneType, track.ZoneTitle);
            }

            return string.Format
                ("{0}: {1}: '{2}' (submitted by {3} {4})",
                 sessionTime, type, synopsis, track.ZoneType, track.ZoneTitle);
        }

        #region Communications arrows - tracking behaviour
        /// <summary>
        /// Creates the list on first use, so an item that never gets a target keeps a null
        /// arrowsTo.
        /// </summary>
        public void AddCommunicationTarget(TrackReference target)
        {
            if (arrowsTo == null) { arrowsTo = new List<TrackReference>(); }
            arrowsTo.Add(target);
        }
        #endregion


        #region Implementing ITimelineItem

        public TimelineCaptionTreatment CaptionTreatment
        {
            get 
            { 
                // An item hidden from debrief (Never) is drawn with a crossed-out caption; every
                // other visibility draws plain.
                if(debriefVisibility == DebriefVisibility.Never)
                    return TimelineCaptionTreatment.CrossedOut;
                else
                    return TimelineCaptionTreatment.Plain;
            }
        }

        public ScenarioEventZone[] InhabitableTracks
        {
            get { return null; }
        }

        public TrackReference Track
        {
            get { return track; }
            set { track = value; }
        }

        /// <summary>
        /// Priority order: a scenario event goes to the main row; otherwise a user submission
        /// decides for itself; otherwise an app interaction goes to the actions row; anything else
        /// falls back to the main row.
        /// </summary>
        public TrackRowId RowPlacement
        {
            get
            {
                // Events go in the main row, app interactions in the actions row.
                // For user submissions (ie, with no event) return the user sub's preference
                // Default position of the main row...
                return (eventDetails != null) ? 
                    TrackRowId.MainRow 
                    : (userSubmission != null ? userSubmission.RowPlacement 
                    : appInteraction != null ? TrackRowId.ActionsRow
                    : TrackRowId.MainRow);
            }

        }

        /// <summary>
        /// Only uniqueId is remapped through the substitutor; payload ids and the track are left
        /// unchanged.
        /// </summary>
        public void ApplyGuidSubstitution(ILifetimeScope lifetimeScope, GuidSubstitutor guidSubstitutor)
        {
            uniqueId = guidSubstitutor.GetSubstitution(uniqueId);
        }

        public TrackReference[] CommunicationTargets
        {
            get { return null; }
        }

        /// <summary>
        /// Seconds are taken from sessionTime; for an item created after the scenario, setting 90.5
        /// gives a sessionTime of 00:01:30.5, and for any other item the setter throws.
        /// </summary>
        public double TimeInSeconds
        {
            get
            {
                return sessionTime.TotalSeconds;
            }
            set
            {
                if (isCreatedAfterScenario)
                {
                    sessionTime = TimeSpan.FromSeconds(value);
                }
                else
                {
                    throw new Exception("Shouldn't be setting SecondsIntoRegion for a history item");
                }
            }
        }

        public double DurationInSeconds
        {
            get
            {
                // Only a ScenarioEvent-type item with event details takes the event's duration; a
                // user submission gives its own Duration in seconds; every other case, skipped
                // events included, gives 0.
                return eventDetails != null && type == HistoryItemType.ScenarioEvent ? eventDetails.DurationInSeconds
                    : eventDetails != null && type == HistoryItemType.SkippedScenarioEvent ? 0
                    : userSubmission != null ? userSubmission.Duration.TotalSeconds
                    : simulationWarning != null ? 0
                    : arenaStateLog != null ? 0 
                    : 0;

            }
            set
            {
                throw new Exception("You shouldn't be setting duration on a history item - " + 
                    "set the duration of its contained ITimelineItem instead, be it a scenario event or a user submission");
            }
        }

        public bool AutoGenerated
        {
            get { return false; }
        }

        public Guid AutoGeneratedBy
        {
            get { return Guid.Empty; }
        }

        public virtual bool IsPotentiallyMoveable
        {
            get { return false; }
        }

        /// <summary>
        /// Only items added after the scenario ran may be deleted from the timeline.
        /// </summary>
        public virtual bool IsPotentiallyDeletable
        {
            get { return isCreatedAfterScenario; }
        }

        public string IconNickname
        {
            get
            {
                // Scenario events use their own icon nickname prefixed with "History"; otherwise
                // the first set payload in this order supplies the icon, with app server state
                // using a fixed id and null when nothing is set.
                return eventDetails != null && type == HistoryItemType.ScenarioEvent ? String.Format("History{0}", eventDetails.IconNickname)
                    : eventDetails != null && type == HistoryItemType.SkippedScenarioEvent ? "SkippedEvent"
                    : userSubmission != null ? userSubmission.IconNickname
                    : appInteraction != null ? appInteraction.IconNickname
                    : simulationWarning != null ? simulationWarning.IconNickname
                    : arenaStateLog != null ? arenaStateLog.IconNickname
                    : (appServerState != null) ? (TimelineIconIds.ApplicationStateLog)
                    : null
                    ;

            }
        }

        public TimelineIconTreatment[] IconTreatments
        {
            get
            {
                // A new one-element array is built on each read for hidden items; visible items
                // get null.
                return debriefVisibility == DebriefVisibility.Never ?
                    new[] { TimelineIconTreatment.CrossedOut }
                    : null;
            }
        }

        /// <summary>
        /// The clone is a new object but keeps the same uniqueId, and arenaStateLog and track are
        /// shared with the source rather than copied.
        /// </summary>
        public ITimelineItem Clone()
        {
            return new HistoryItemDetails(this);
        }

        public string TinyCaption
        {
            get
            {
                // Only scenario events supply tiny caption text; an app interaction gives null and
                // every other case gives an empty string.
                return
                    eventDetails != null && type == HistoryItemType.ScenarioEvent ? eventDetails.TinyCaption
                    : eventDetails != null && type == HistoryItemType.SkippedScenarioEvent ? ""
                    : userSubmission != null ? ""
                    : appInteraction != null ? null
                    : simulationWarning != null ? ""
                    : arenaStateLog != null ? "" 
                    : "";
            }
        }

        public string LongCaption
        {
            get
            {
                // Chosen by type first, so a ScenarioEvent or SkippedScenarioEvent item must have
                // eventDetails set or this throws; other types fall through the payload fields in
                // order.
                return
                    type == HistoryItemType.ScenarioEvent ? eventDetails.LongCaption
                    : type == HistoryItemType.SkippedScenarioEvent ? "Skipped " + ScenarioEvent.EventTypeToUserReadableString(eventDetails.EventType) + " Event"
                    : userSubmission != null ? userSubmission.LongCaption
                    : appInteraction != null ? appInteraction.LongCaption
                    : simulationWarning != null ? simulationWarning.Synopsis
                    : arenaStateLog != null ? arenaStateLog.UpdatesSynopsis
                    : null;
            }
        }

        public string FullPreviewText
        {
            get
            {
                // Event items show the event's own preview text; everything else reuses
                // LongCaption.
                return (type == HistoryItemType.ScenarioEvent || type == HistoryItemType.SkippedScenarioEvent) ? eventDetails.FullPreviewText
                    : LongCaption;
            }
        }

        public bool DurationVisible
        {
            get
            {
                // Skipped events hide their duration; every non-event item shows it.
                return type == HistoryItemType.ScenarioEvent ? eventDetails.DurationVisible
                    : type == HistoryItemType.SkippedScenarioEvent ? false
                    : true;
            }
        }

        public Color LongCaptionColor
        {
            // Skipped events are greyed out in silver; all others use dark grey (70, 70, 70).
            get { return type == HistoryItemType.SkippedScenarioEvent ? Color.Silver : Color.FromArgb(70, 70, 70); }
        }

        public bool LongCaptionEnclosed
        {
            get { return false; }
        }

        public ITimelineItem FollowUpItem
        { 
            get { return null; } 
        }

        public bool CopyStateFrom(ITimelineItem referenceItem)
        {
            // Returns false and changes nothing when the reference is not a HistoryItemDetails.
            return referenceItem is HistoryItemDetails && CopyStateFrom((HistoryItemDetails)referenceItem);
        }

        /// <summary>
        /// Always returns true. The event, user submission, app interaction, app server state and
        /// simulation warning are copied through their copy constructors or Clone, and arrowsTo
        /// gets a new list holding the same TrackReference elements. arenaStateLog and track are
        /// assigned by reference. A null reference throws NullReferenceException.
        /// </summary>
        public bool CopyStateFrom(HistoryItemDetails reference)
        {
            uniqueId = reference.uniqueId;
            type = reference.type;
            sessionState = reference.sessionState;
            sessionTime = reference.sessionTime;
            eventDetails = reference.eventDetails == null 
                ? null 
                : new ScenarioEvent(reference.eventDetails);
            userSubmission = reference.userSubmission == null 
                ? null 
                : (IUserSubmission)reference.userSubmission.Clone();
            appInteraction = reference.appInteraction == null
                ? null
                : (IAppInteraction)reference.appInteraction.Clone();
            synopsis = reference.synopsis;
            arenaStateLog = reference.arenaStateLog;
            appServerState = reference.appServerState == null 
                ? null 
                : (InfoTreeNodeCollection)reference.appServerState.Clone();
            simulationWarning = reference.simulationWarning == null 
                ? null :
                new SimulationWarning(reference.simulationWarning);
            track = reference.track;
            arrowsTo = reference.arrowsTo == null 
                ? null 
                : new List<TrackReference>(reference.arrowsTo);
            debriefVisibility = reference.debriefVisibility;
            isCreatedAfterScenario = reference.isCreatedAfterScenario;
            return true;
        }

        #endregion

        #region Equality
        public override bool Equals(object obj)
        {
            // Compares uniqueId and every payload and display field, but not
            // isCreatedAfterScenario. arrowsTo uses List's Equals, which compares list instances,
            // so two items with separate but identical non-null lists are not equal.
            if (ReferenceEquals(this, obj)) return true;

            HistoryItemDetails other = obj as HistoryItemDetails;
            if (other == null)
            {
                return false;
            }
            if (uniqueId != other.uniqueId) return false;
            if (!Equals(type, other.type)) return false;
            if (!Equals(sessionState, other.sessionState)) return false;
            if (!Equals(sessionTime, other.sessionTime)) return false;
            if (!Equals(eventDetails, other.eventDetails)) return false;
            if (!Equals(userSubmission, other.userSubmission)) return false;
            if (!Equals(appInteraction, other.appInteraction)) return false;
            if (!Equals(synopsis, other.synopsis)) return false;
            if (!Equals(arenaStateLog, other.arenaStateLog)) return false;
            if (!Equals(appServerState, other.appServerState)) return false;
            if (!Equals(simulationWarning, other.simulationWarning)) return false;
            if (!Equals(track, other.track)) return false;
            if (!Equals(arrowsTo, other.arrowsTo)) return false;
            if (!Equals(debriefVisibility, other.debriefVisibility)) return false;
            // (do not consider: duration)
            return true;
        }
        
        public override int GetHashCode()
        {
            // Folds each field in by multiplying by 29 and adding, and wraps on overflow under the
            // default unchecked arithmetic. track is hashed twice and read without a null check,
            // so hashing needs a non-null track.
            var hashCode = uniqueId.GetHashCode();
            hashCode = (hashCode*29) + type.GetHashCode();
            hashCode = (hashCode*29) + sessionState.GetHashCode();
            hashCode = (hashCode*29) + sessionTime.GetHashCode();
            hashCode = (hashCode*29) + (eventDetails != null ? eventDetails.GetHashCode() : 0);
            hashCode = (hashCode*29) + (userSubmission != null ? userSubmission.GetHashCode() : 0);
            hashCode = (hashCode*29) + (appInteraction != null ? appInteraction.GetHashCode() : 0);
            hashCode = (hashCode*29) + (synopsis != null ? synopsis.GetHashCode() : 0);
            hashCode = (hashCode*29) + (arenaStateLog != null ? arenaStateLog.GetHashCode() : 0);
            hashCode = (hashCode*29) + (appServerState != null ? appServerState.GetHashCode() : 0);
            hashCode = (hashCode*29) + (simulationWarning != null ? simulationWarning.GetHashCode() : 0);
            hashCode = (hashCode*29) + track.GetHashCode();
            hashCode = (hashCode*29) + (arrowsTo != null ? arrowsTo.GetHashCode() : 0);
            hashCode = (hashCode*29) + (track.GetHashCode());
            hashCode = (hashCode*29) + (debriefVisibility.GetHashCode());
            // (do not consider: duration)
            return hashCode;
        }

        #endregion
        
        public object Payload
        {
            get
            {
                // The returned payload is picked by type, not by which field happens to be set;
                // any type not listed gives null.
                switch (type)
                {
                    case HistoryItemType.ScenarioEvent:
                        return eventDetails;
                    case HistoryItemType.SkippedScenarioEvent:
                        return eventDetails;
                    case HistoryItemType.UserSubmission:
                        return userSubmission;
                    case HistoryItemType.SimArenaStateLog:
                        return arenaStateLog;
                    case HistoryItemType.ApplicationStateLog:
                        return appServerState;
                    case HistoryItemType.SimulationWarning:
                        return simulationWarning;
                    case HistoryItemType.UserAppInteraction:
                        return appInteraction;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Returns the specialised object for the given contents of this history item.
        /// For ScenarioEvent history items for example, returns the ScenarioEvent itself.
        /// Used by the scenario timeline forms for constructing forms etc.
        /// </summary>
        public virtual object GetKeyForDisplay()
        {
            // A ScenarioEvent item returns its boxed EventType; any other type returns the runtime
            // type of Payload, which needs a non-null payload or this throws.
            return type == HistoryItemType.ScenarioEvent ? eventDetails.EventType : (object) Payload.GetType();
        }

        public DebriefVisibility DebriefVisibility
        {
            get { return debriefVisibility; }
            set
            {
                // Subscribers are notified only when the value actually changes, so setting the
                // same visibility again raises nothing.
                if (debriefVisibility != value)
                {
                    debriefVisibility = value;
                    fireItemChanged(TimelineItemChangeType.ContentsChanged);
                }
            }
        }
    }
}
