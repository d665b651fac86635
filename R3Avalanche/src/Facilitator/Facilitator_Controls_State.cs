/*
 * Keeps a mutable snapshot of a facilitated session: its state, clock values, inject lists,
 * screen, role and chat data, and the raw flags that say which actions are available. Setters
 * store each raw flag, while most action getters combine it with derived conditions such as pause,
 * welcome screen, facilitator mode and pending inject release. Several getters return an empty
 * array, empty string or new object instead of null. The inject queries group injects by
 * TimeInSeconds. CopyDetailsFrom copies a fixed subset of fields, and Reset uses it with a fresh
 * InitialState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Types;

namespace R3.Avalanche.Facilitator
{
    /// <summary> Simple object which, apart from the IInjectsInPlay - inject time mapping, is all a UI cares about </summary>
    public class FacilitatorControlsState
    {
        /// <summary>
        /// A value of -1 means there is no session. It is set by the constructor and read by
        /// IsSessionInProgress.
        /// </summary>
        private int currentSessionId;
        /// <summary>
        /// The constructor overwrites this with its argument, which can be null. The Injects getter
        /// covers that case.
        /// </summary>
        private ScenarioEvent[] injects = new ScenarioEvent[0];
        private ScenarioPlayMode scenarioPlayMode;
        private SessionState sessionState;
        private TimeSpan sessionTime;
        private DateTime scenarioTime;
        private TimeSpan exerciseDuration;
        private ScenarioType scenarioType;
        private ScenarioEvent[] occuredInjects = new ScenarioEvent[0];
        private ScenarioEvent[] upcomingInjects = new ScenarioEvent[0];
        /// <summary>
        /// This field has no default and its getter does not substitute one, so it can read back as
        /// null.
        /// </summary>
        private Dictionary<ScenarioEvent, double> overdueInjects;
        private ScenarioEvent mostRecentInject;
        private TabletopScreenState screenState;
        private string[] roleTitlesOccupied;
        private string[] connectedUserLogins;
        private string roleCurrentlyOnCamera;
        private OpinionListState opinionList;
        private string[] busyUsers;
        private bool actionAvailableShowNextInject;
        private bool actionAvailableShowPreviousInject;
        private bool actionAvailableShowWhiteboard;
        private bool actionAvailableHideWhiteboard;
        private bool actionAvailableHideBlankScreen;
        private bool actionAvailableShowBlankScreen;
        private bool actionAvailableScrollUp;
        private bool actionAvailableScrollDown;
        private bool groupChat;
        private bool newIncomingChatMessage;
        private bool isAwaitingInjectRelease;

        public int CurrentSessionId {
            get { return currentSessionId; }
            set { currentSessionId = value; }
        }

        public ScenarioPlayMode ScenarioPlayMode {
            get { return scenarioPlayMode; }
            set { scenarioPlayMode = value; }
        }

        public SessionState SessionState {
            get { return sessionState; }
            set { sessionState = value; }
        }

        public TimeSpan SessionTime {
            get { return sessionTime; }
            set { sessionTime = value; }
        }

        public DateTime ScenarioTime {
            get { return scenarioTime; }
            set { scenarioTime = value; }
        }

        public TimeSpan ExerciseDuration {
            get { return exerciseDuration; }
            set { exerciseDuration = value; }
        }

        public ScenarioType ScenarioType {
            get { return scenarioType; }
            set { scenarioType = value; }
        }

        public ScenarioEvent[] Injects {
            // When the field is null, each read returns a new empty array, so changes made to that
            // array are not kept.
            get { return injects ?? new ScenarioEvent[0]; }
            set { injects = value; }
        }

        public ScenarioEvent[] OccuredInjects {
            get { return occuredInjects ?? new ScenarioEvent[0]; }
            set { occuredInjects = value; }
        }

        public ScenarioEvent[] UpcomingInjects {
            get { return upcomingInjects ?? new ScenarioEvent[0]; }
            set { upcomingInjects = value; }
        }

        public Dictionary<ScenarioEvent, double> OverdueInjects {
            get { return overdueInjects; }
            set { overdueInjects = value; }
        }

        public ScenarioEvent MostRecentInject {
            get { return mostRecentInject; }
            set { mostRecentInject = value; }
        }

        public TabletopScreenState ScreenState {
            get { return screenState; }
            set { screenState = value; }
        }

        public bool ActionAvailableShowBlankScreen {
            // The getter hides the stored flag while paused, so reading back a flag that was just
            // set to true can give false.
            get { return actionAvailableShowBlankScreen && !isPaused; }
            set { actionAvailableShowBlankScreen = value; }
        }

        public bool ActionAvailableHideBlankScreen {
            get { return actionAvailableHideBlankScreen && !isPaused; }
            set { actionAvailableHideBlankScreen = value; }
        }

        public bool ActionAvailableShowWhiteboard {
            get { return actionAvailableShowWhiteboard && !isPaused; }
            set { actionAvailableShowWhiteboard = value; }
        }

        public bool ActionAvailableHideWhiteboard {
            get { return actionAvailableHideWhiteboard && !isPaused; }
            set { actionAvailableHideWhiteboard = value; }
        }

        /// <summary>
        /// Has no stored flag of its own. It is true only when there is a most recent inject and
        /// the session is not paused.
        /// </summary>
        public bool ActionAvailableReplayCurrentInject
        {
            get {
                if (mostRecentInject == null)
                    return false;
                return !isPaused;
            }
        }

        public bool ActionAvailableShowNextInject {
            get {
                if (!actionAvailableShowNextInject)
                    return false;
                // Pausing blocks this action except on the welcome screen. For example, a session
                // paused before any inject has been shown can still go to the next inject.
                if (isPaused && !isOnWelcomeScreen)
                    return false;
                // FacilitatorMode starts as false in the constructor, so this action stays
                // unavailable until that property is set to true.
                if (!FacilitatorMode)
                    return false;
                if (isAwaitingInjectRelease)
                    return false;
                return true;
            }
            set { actionAvailableShowNextInject = value; }
        }

        public bool ActionAvailableShowPreviousInject {
            get {
                if (!actionAvailableShowPreviousInject)
                    return false;
                // Unlike the next-inject action, this one has no welcome-screen exception while
                // paused.
                if (isPaused)
                    return false;
                if (!FacilitatorMode)
                    return false;
                if (isAwaitingInjectRelease)
                    return false;
                return true;
            }
            set { actionAvailableShowPreviousInject = value; }
        }

        public string[] ConnectedUserLogins
        {
            get { return connectedUserLogins ?? new string[0]; }
            set { connectedUserLogins = value; }
        }

        public string[] RoleTitlesOccupied
        {
            get { return roleTitlesOccupied ?? new string[0]; }
            set { roleTitlesOccupied = value; }
        }

        public string RoleCurrentlyOnCamera
        {
            get { return roleCurrentlyOnCamera ?? ""; }
            set { roleCurrentlyOnCamera = value; }
        }

        public OpinionListState OpinionList
        {
            // A null field yields a new OpinionListState on each read, and that object is not
            // stored back.
            get { return opinionList ?? new OpinionListState(); }
            set { opinionList = value; }
        }

        public string[] BusyUsers
        {
            get { return busyUsers ?? new string[0]; }
            set { busyUsers = value; }
        }

        public bool GroupChat
        {
            get { return groupChat; }
            set { groupChat = value; }
        }

        // Helpers
        
        private bool isPaused
        {
            get { return sessionState == SessionState.Paused; }
        }

        private bool isOnWelcomeScreen
        {
            // Having no most recent inject counts as being on the welcome screen.
            get { return mostRecentInject == null || mostRecentInject.EventType == ScenarioEventType.Welcome; }
        }

        public ScenarioEvent NextInject {
            get {
                if (upcomingInjects == null || upcomingInjects.Length == 0)
                    return null;
                // ReSharper disable once PossibleNullReferenceException
                return upcomingInjects.FirstOrDefault(inject => inject.IsEnabled);
            }
        }

        public List<ScenarioEvent> NextInjects
        {
            get { return calculateNextInjects(); }
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing is upcoming or nothing is enabled.
        /// Otherwise it collects the enabled injects from the first run of entries sharing the
        /// first enabled inject's time.
        /// </summary>
        private List<ScenarioEvent> calculateNextInjects()
        {
            if (upcomingInjects == null || upcomingInjects.Length == 0)
                return null;
            var nextInject = upcomingInjects.FirstOrDefault(inject => inject.IsEnabled);
            if (nextInject == null)
                return null;
            var nextInjectTimeInSeconds = nextInject.TimeInSeconds; 
            var retval = new List<ScenarioEvent>();
            var accumulate = false;
            for (var i = 0; i < upcomingInjects.Length; i++) {
                // Example: times [10 disabled, 20 enabled, 20 disabled, 20 enabled, 30] give
                // target 20 and return the two enabled 20s. Entries before the run are skipped
                // because accumulate is still false.
                if (upcomingInjects[i].TimeInSeconds == nextInjectTimeInSeconds) {
                    if (upcomingInjects[i].IsEnabled) {
                        retval.Add(upcomingInjects[i]);
                        accumulate = true;
                    }
                    continue;
                }

                // Stops at the first different time after the run has started. With [20, 30, 20],
                // all enabled, only the first 20 is returned.
                if (accumulate)
                    break;
            }
            return retval;
        }
        
        public double NextInjectDueIn {
            get {
                // Returns -1 when there is no enabled upcoming inject. Otherwise it returns
                // seconds until due, which becomes negative once PlaylinePosition passes the
                // inject's time.
                if (upcomingInjects == null || upcomingInjects.Length == 0)
                    return -1;
                var nextInject = upcomingInjects.FirstOrDefault(inject => inject.IsEnabled);
                if (nextInject == null)
                    return -1;
                return nextInject.TimeInSeconds - PlaylinePosition;
            }
        }

        public string[] BusySiteNames
        {
            get {
                if (!busyUsers.Any())
                    return new string[0];
                // Maps each busy login to the Title of its role through RoleLookup using
                // RolesInvolved, so RoleLookup must be assigned before this is read.
                return busyUsers.Select(login => RoleLookup.GetRoleForPerson(login, RolesInvolved).Title).ToArray();
            }
        }

        public List<ScenarioEvent> MostRecentInjects
        {
            get {
                if (occuredInjects != null && occuredInjects.Any())
                {
                    // Includes disabled injects. Example: occurred times [5, 10, 10] return both
                    // injects at 10.
                    var latest_time = occuredInjects.Max(e => e.TimeInSeconds);
                    return occuredInjects.Where(e => e.TimeInSeconds == latest_time).ToList();
                }
                else
                {
                    return new List<ScenarioEvent>();
                }
            }
        }
        public List<ScenarioEvent> PreviousInjects
        {
            get {
                // Takes the time group just before the latest one, counting enabled injects only.
                // Example: enabled times [5, 10, 10, 20] give latest 20, remaining [5, 10, 10],
                // and result [10, 10]. A single distinct time gives an empty list.
                if (occuredInjects != null && occuredInjects.Any(e => e.IsEnabled))
                {
                    var latest_occurred_time = occuredInjects
                        .Where(e => e.IsEnabled)
                        .Max(e => e.TimeInSeconds);
                    var remaining_injects = occuredInjects
                        .Where(e => e.TimeInSeconds < latest_occurred_time && e.IsEnabled)
                        .ToList();
                    if (remaining_injects.Any())
                    {
                        var next_latest_occurred_time = remaining_injects.Max(r => r.TimeInSeconds);
                        return remaining_injects
                            .Where(r => r.TimeInSeconds == next_latest_occurred_time)
                            .ToList();
                    }
                }
                return new List<ScenarioEvent>();
            }
        }

        // Initialization

        public FacilitatorControlsState(SessionState sessionState, 
            ScenarioEvent[] injects, 
            bool actionAvailableShowNextInject, 
            bool actionAvailableShowPreviousInject,
            bool actionAvailableShowWhiteboard, 
            bool actionAvailableHideWhiteboard, 
            bool actionAvailableShowBlankScreen, 
            bool actionAvailableHideBlankScreen) {
            this.sessionState = sessionState;
            this.injects = injects;
            this.actionAvailableShowNextInject = actionAvailableShowNextInject;
            this.actionAvailableShowPreviousInject = actionAvailableShowPreviousInject;
            this.actionAvailableShowWhiteboard = actionAvailableShowWhiteboard;
            this.actionAvailableHideWhiteboard = actionAvailableHideWhiteboard;
            this.actionAvailableShowBlankScreen = actionAvailableShowBlankScreen;
            this.actionAvailableHideBlankScreen = actionAvailableHideBlankScreen;
            // These defaults mean facilitator mode is off, there are no busy users, there is an
            // empty opinion list, and no session is in progress.
            FacilitatorMode = false;
            busyUsers = new string[0];
            opinionList = new OpinionListState();
            currentSessionId = -1;
        }

        /// <summary>
        /// Arrays, the dictionary and the opinion list are copied by reference, so both instances
        /// share them afterwards. Fields not assigned here keep their current values: upcoming
        /// injects, exercise duration, the scroll flags, group chat, the new-message flag, awaiting
        /// release, and the auto-properties other than IsWelcomingAwaitingStart.
        /// </summary>
        public void CopyDetailsFrom(FacilitatorControlsState state)
        {
            currentSessionId = state.currentSessionId;
            scenarioPlayMode = state.scenarioPlayMode;
            sessionState = state.sessionState;
            sessionTime = state.sessionTime;
            scenarioTime = state.scenarioTime;
            scenarioType = state.scenarioType;
            injects = state.injects;
            occuredInjects = state.occuredInjects;
            overdueInjects = state.overdueInjects;
            mostRecentInject = state.mostRecentInject;

            IsWelcomingAwaitingStart = state.IsWelcomingAwaitingStart;
            
            actionAvailableShowNextInject = state.actionAvailableShowNextInject;
            actionAvailableShowPreviousInject = state.actionAvailableShowPreviousInject;
            actionAvailableShowWhiteboard = state.actionAvailableShowWhiteboard;
            actionAvailableHideWhiteboard = state.actionAvailableHideWhiteboard;
            actionAvailableShowBlankScreen = state.actionAvailableShowBlankScreen;
            actionAvailableHideBlankScreen = state.actionAvailableHideBlankScreen;

            connectedUserLogins = state.connectedUserLogins;
            roleTitlesOccupied = state.roleTitlesOccupied;
            roleCurrentlyOnCamera = state.roleCurrentlyOnCamera;
            opinionList = state.opinionList;
            busyUsers = state.busyUsers;
        }

        /// <summary>
        /// Builds a new instance on each read. It has AwaitStart state and no injects, and only the
        /// show-whiteboard and show-blank-screen actions are available.
        /// </summary>
        public static FacilitatorControlsState InitialState {
            get { return new FacilitatorControlsState(SessionState.AwaitStart, 
                new ScenarioEvent[0], 
                false, 
                false, 
                true, 
                false, 
                true, 
                false); }
        }

        public bool FacilitatorMode { get; set; }

        public IRoleAssignments RoleLookup { get; set; }

        public ILocationList LocationsInvolved { get; set; }

        public IRoleList RolesInvolved { get; set; }

        public IParticipantList PeopleInvolved { get; set; }

        public double PlaylinePosition { get; set; }

        public double PlaylineHoldPosition { get; set; }
        
        public bool IsWelcomingAwaitingStart { get; set; }

        public bool IsSessionInProgress {
            get { 
                // Set to -1 by the constructor, and copied back to -1 by Reset.
                return currentSessionId >= 0; 
            }
        }

        public bool IsPaused {
            get { return SessionState == SessionState.Paused; }
        }

        public bool IsPlaying {
            get { return SessionState == SessionState.Playing; }
        }

        public bool CanFastForward {
            // Fast-forward is allowed only while playing, not while paused.
            get { return IsPlaying; }
        }

        public bool IsSessionRunning {
            get { return IsPlaying || IsPaused; }
        }

        public bool IsInFinalNotes {
            get { return SessionState == SessionState.EndingSoon; }
        }

        public bool IsHoldingOnAnyInject {
            // Any negative hold position means no hold. The default of 0 counts as holding.
            get { return PlaylineHoldPosition >= 0; }
        }

        public bool ActionAvailableScrollUp {
            get { return actionAvailableScrollUp && !isPaused; }
            set { actionAvailableScrollUp = value; }
        }

        public bool ActionAvailableScrollDown {
            get { return actionAvailableScrollDown && !isPaused; }
            set { actionAvailableScrollDown = value; }
        }

        public bool NewIncomingChatMessage {
            get { return newIncomingChatMessage; }
            set { newIncomingChatMessage = value; }
        }
        
        public bool IsAwaitingInjectRelease {
            get { return isAwaitingInjectRelease; }
            set { isAwaitingInjectRelease = value; }
        }

        public int SimulationProgressCurrentIndex { get; set; }

        public int SimulationProgressEndIndex { get; set; }

        public void Reset()
        {
            // Returns only the fields that CopyDetailsFrom handles to their initial values. Fields
            // outside that subset are left as they are.
            CopyDetailsFrom(InitialState);
        }
    }

    /// <summary>
    /// Exception for facilitator-control errors, with an optional inner exception as the cause.
    /// </summary>
    public class FacilitatorControlsException : Exception
    {
        public FacilitatorControlsException(string message) : base(message)
        {
        }

        public FacilitatorControlsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Carries a message text and an exception together as event data, in public fields that can be
    /// changed.
    /// </summary>
    public class StringAndExceptionEventArgs : EventArgs
    {
        public string Text;
        public Exception Exception;

        public StringAndExceptionEventArgs(string text, Exception exception)
        {
            Text = text;
            Exception = exception;
        }
    }
}
