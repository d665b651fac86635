/*
 * Keeps a time-indexed history of whiteboard submissions and exposes, for WPF binding, the set of
 * boards as they stood at a chosen playback time. RegisterChange files each submission in a global
 * time list and a per-board list, then rebuilds the shared WhiteboardPool for CurrentTime, or for
 * LastKnownTime in final-states mode. That rebuild also refreshes the selected site's board list
 * and raises change notifications. Between BeginUpdate and EndUpdate, rebuilds and notifications
 * are deferred and replayed once. The GetTimeOf methods answer navigation queries (initial,
 * previous, next, final, last edit) from the same two lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using R3.Avalanche.Types;

namespace R3.Avalanche.Whiteboard
{
    public class WhiteboardHistoryHelper : DependencyObject, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Changing the site login re-filters SelectedSiteBoards through showBoardsForSelectedSite.
        /// </summary>
        public static readonly DependencyProperty SelectedSiteLoginProperty = DependencyProperty.Register("SelectedSiteLogin", typeof (string), typeof (WhiteboardHistoryHelper), new PropertyMetadata(handleSelectedSiteLoginChanged));

        public static readonly DependencyProperty SelectedBoardProperty = DependencyProperty.Register("SelectedBoard", typeof (WhiteboardKey), typeof (WhiteboardHistoryHelper));

        public static readonly DependencyProperty SelectedSiteBoardsProperty = DependencyProperty.Register("SelectedSiteBoards", typeof (ICollection<WhiteboardKey>), typeof (WhiteboardHistoryHelper), new PropertyMetadata(handleSelectedSiteBoardsChanged));
        public static readonly DependencyProperty WhiteboardControllerProperty = DependencyProperty.Register("WhiteboardController", typeof (WhiteboardController), typeof (WhiteboardHistoryHelper));

        /// <summary>
        /// Defaults to showing states at CurrentTime; switching mode triggers an immediate pool
        /// rebuild.
        /// </summary>
        public static readonly DependencyProperty TimeViewModeProperty = DependencyProperty.Register("TimeViewMode", typeof (WhiteboardHistoryViewMode), typeof (WhiteboardHistoryHelper), new PropertyMetadata(WhiteboardHistoryViewMode.ViewStatesAtCurrentTime,handleTimeViewModeChanged));
        /// <summary>
        /// Whether set through the CLR setter or by a binding, the change callback rebuilds the
        /// pool for the new time.
        /// </summary>
        public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register("CurrentTime", typeof (TimeSpan), typeof (WhiteboardHistoryHelper), new PropertyMetadata(handleCurrentTimeChanged));
        public static readonly DependencyProperty LastKnownTimeProperty = DependencyProperty.Register("LastKnownTime", typeof (TimeSpan), typeof (WhiteboardHistoryHelper));

        public static readonly DependencyProperty CurrentTimeWhiteboardsProperty = DependencyProperty.Register("CurrentTimeWhiteboards", typeof (WhiteboardPool), typeof (WhiteboardHistoryHelper));

        public static readonly DependencyProperty AllKnownWhiteboardOwnersProperty = DependencyProperty.Register("AllKnownWhiteboardOwners", typeof (WhiteboardOwnerCollection), typeof (WhiteboardHistoryHelper));
        public static readonly DependencyProperty AllKnownWhiteboardOwnersAtCurrentTimeProperty = DependencyProperty.Register("AllKnownWhiteboardOwnersAtCurrentTime", typeof (WhiteboardOwnerCollection), typeof (WhiteboardHistoryHelper));

        public static readonly DependencyProperty AllKnownWhiteboardsProperty = DependencyProperty.Register("AllKnownWhiteboards", typeof (WhiteboardKeyCollection), typeof (WhiteboardHistoryHelper));

        #endregion

        #region Private Members

        /// <summary>
        /// Every registered submission, keyed by its start time after collision adjustment, so each
        /// key is unique across all boards.
        /// </summary>
        private readonly SortedList<TimeSpan, WhiteboardSubmission> changesByTime;
        /// <summary>
        /// The same submissions grouped per board, using the identical adjusted keys as
        /// changesByTime, so a time found in one list also occurs in the other.
        /// </summary>
        private readonly Dictionary<WhiteboardKey, SortedList<TimeSpan, WhiteboardSubmission>> changesByBoard;


        private readonly WhiteboardOwnerCollection allKnownWhiteboardOwners;
        private readonly WhiteboardOwnerCollection allKnownWhiteboardOwnersAtCurrentTime;

        private readonly WhiteboardKeyCollection allKnownWhiteboards;
        private readonly WhiteboardKeyCollection selectedSiteBoards;

        private readonly WhiteboardPool currentTimeWhiteboards;

        /// <summary>
        /// True between BeginUpdate and EndUpdate; while set, pool rebuilds are skipped and
        /// notifications are queued.
        /// </summary>
        private bool isUpdating;
        /// <summary>
        /// Records that RegisterChange skipped a rebuild during an update, so EndUpdate knows to
        /// run one.
        /// </summary>
        private bool registeredChangesPendingUpdate;

        /// <summary>
        /// Names of properties whose notifications were held back during an update; EndUpdate
        /// raises and clears them.
        /// </summary>
        private Set<string> propertiesChangedWhileUpdating;

        private readonly IDisplayNameLookup displayNameLookup;

        #endregion

        #region Event Handlers

        public WhiteboardHistoryHelper(IDisplayNameLookup displayNameLookup, IEnumerable<string> siteLogins, IWhiteboardImageProvider imageProvider, IWhiteboardSiteInfoProvider siteInfoProvider)
        {
            this.displayNameLookup = displayNameLookup;

            changesByTime = new SortedList<TimeSpan, WhiteboardSubmission>();
            changesByBoard = new Dictionary<WhiteboardKey, SortedList<TimeSpan, WhiteboardSubmission>>();

            currentTimeWhiteboards = new WhiteboardPool();
            propertiesChangedWhileUpdating = new Set<string>();

            allKnownWhiteboards = new WhiteboardKeyCollection();
            allKnownWhiteboardOwners = new WhiteboardOwnerCollection();
            allKnownWhiteboardOwnersAtCurrentTime = new WhiteboardOwnerCollection();

            // The controller wraps currentTimeWhiteboards itself, so every rebuild of that pool is
            // what the controller presents.
            WhiteboardController = new WhiteboardController(currentTimeWhiteboards, displayNameLookup, null, imageProvider, siteInfoProvider);

            selectedSiteBoards = new WhiteboardKeyCollection();
            // Owners are added in siteLogins order with display names resolved now; the list is
            // not refreshed later if names change.
            foreach (var siteLogin in siteLogins)
                allKnownWhiteboardOwners.Add(new WhiteboardOwnerDetails(siteLogin, displayNameLookup.GetDisplayNameForUser(siteLogin)));

            // When a site info provider is given, its sorted collection replaces the one just
            // filled, so the exposed owner order comes from SortSites.
            if (siteInfoProvider != null)
                allKnownWhiteboardOwners = siteInfoProvider.SortSites(allKnownWhiteboardOwners);

            firePropertyChanged(AllKnownWhiteboardOwnersProperty.Name);
        }

        public void RegisterChange(WhiteboardSubmission change)
        {

            // Submissions sharing a start time are nudged forward 1 ms at a time until the key is
            // free; for example three changes at 10.000 s are stored at 10.000, 10.001 and 10.002
            // s, keeping their arrival order.
            var startTime = change.StartTime;
            while (changesByTime.ContainsKey(startTime))
            {
                startTime += TimeSpan.FromMilliseconds(1);
            }
            changesByTime.Add(startTime, change);

            // The per-board list receives the adjusted key, not change.StartTime, which keeps both
            // lists aligned and avoids a duplicate-key failure there as well.
            var whiteboardKey = change.WhiteboardKey;
            SortedList<TimeSpan, WhiteboardSubmission> boardChanges;
            if (!changesByBoard.ContainsKey(whiteboardKey))
            {
                boardChanges = new SortedList<TimeSpan, WhiteboardSubmission>();
                changesByBoard[whiteboardKey] = boardChanges;
            }
            else
                boardChanges = changesByBoard[whiteboardKey];

            boardChanges.Add(startTime, change);


            // Boards are matched with WhiteboardKey.Comparer, so an equal key that is a different
            // instance is not added twice.
            if (!allKnownWhiteboards.Contains(whiteboardKey, WhiteboardKey.Comparer))
            {
                allKnownWhiteboards.Add(whiteboardKey);
                firePropertyChanged(AllKnownWhiteboardsProperty.Name);
            }

            // Records the adjusted key, so LastKnownTime can exceed the latest StartTime by a few
            // milliseconds. It is set before the refresh below, which reads it in final-states mode.
            if (startTime > LastKnownTime)
                LastKnownTime = startTime;

            // Outside an update the pool is rebuilt on every call; inside one, the rebuild is
            // deferred to EndUpdate.
            if (!isUpdating)
                updateCurrentTimeWhiteboards();
            else
                registeredChangesPendingUpdate = true;
        }

        #endregion
        
        
        #region Dependency Properties

        // WhiteboardController

        public WhiteboardController WhiteboardController
        {
            get { return (WhiteboardController) GetValue(WhiteboardControllerProperty); }
            set { SetValue(WhiteboardControllerProperty, value); }
        }

        // CurrentTime

        public TimeSpan CurrentTime
        {
            get { return (TimeSpan) GetValue(CurrentTimeProperty); }
            set
            {
                SetValue(CurrentTimeProperty, value);
                // The dependency property callback handles the rebuild; this extra notification
                // only reaches INotifyPropertyChanged listeners when the value is set through this
                // setter.
                firePropertyChanged("CurrentTime");
            }
        }

        private static void handleCurrentTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WhiteboardHistoryHelper)d).handleCurrentTimeChanged();
        }

        // View Mode

        public WhiteboardHistoryViewMode TimeViewMode
        {
            get { return (WhiteboardHistoryViewMode) GetValue(TimeViewModeProperty); }
            set { SetValue(TimeViewModeProperty, value); }
        }

        private static void handleTimeViewModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WhiteboardHistoryHelper)d).updateCurrentTimeWhiteboards();
        }
        
        // Last Known Time

        public TimeSpan LastKnownTime
        {
            get { return (TimeSpan) GetValue(LastKnownTimeProperty); }
            set { SetValue(LastKnownTimeProperty, value); }
        }

        private void handleCurrentTimeChanged()
        {
            updateCurrentTimeWhiteboards();
        }

        private void updateCurrentTimeWhiteboards()
        {
            // Negative playback times are clamped to zero; in final-states mode CurrentTime is
            // ignored and the latest registered time is used instead.
            var time = CurrentTime >= TimeSpan.Zero ? CurrentTime : TimeSpan.Zero;
            if (TimeViewMode == WhiteboardHistoryViewMode.ViewFinalStates)
                time = LastKnownTime;

            updateWhiteboardPoolToReflectTime(currentTimeWhiteboards, time);
        }

        // Current Time Whiteboards

        private void updateWhiteboardPoolToReflectTime(WhiteboardPool whiteboardPool, TimeSpan time)
        {
            // A board counts as known at a time if any of its submissions starts at or before it;
            // boards in the pool but not known at that time are removed first.
            var knownWhiteboardsAtTime = getKnownWhiteboardsAtTime(time);

            foreach (var whiteboardKey in whiteboardPool.AllWhiteboardKeys.Where(wb => !knownWhiteboardsAtTime.Contains(wb, WhiteboardKey.Comparer)).ToList())
                whiteboardPool.RemoveWhiteboard(whiteboardKey);

            foreach (var whiteboardKey in knownWhiteboardsAtTime)
            {
                WhiteboardSubmission foundSubmission = null;
                WhiteboardSubmission nextFoundSubmission = null;

                var boardChanges = changesByBoard.ContainsKey(whiteboardKey) ? changesByBoard[whiteboardKey] : null;
                if (boardChanges != null && boardChanges.Any())
                    foreach (var stateTime in boardChanges.Keys)
                    {
                        var submission = boardChanges[stateTime];
                        if (stateTime <= time && submission.WhiteboardState != null)
                        {
                            foundSubmission = submission;
                        }
                        else if (stateTime > time)
                        {
                            nextFoundSubmission = submission;
                            break;
                        }
                    }
                

                if (foundSubmission != null)
                {
                    // A copy of the stored state is placed in the pool, so timing edits below do
                    // not change the submission in history.
                    var state = new WhiteboardState(foundSubmission.WhiteboardState);
                    state.StartTimeInSeconds = foundSubmission.StartTime.TotalSeconds;
                    if (nextFoundSubmission != null)
                    {
                        // Duration runs to the board's next submission; for example a state at 5 s
                        // with the next change at 12 s and playback at 8 s gives start 5 and
                        // duration 7. With no later submission the duration stays as copied.
                        state.DurationInSeconds = nextFoundSubmission.StartTime.TotalSeconds - foundSubmission.StartTime.TotalSeconds;
                    }
                    whiteboardPool.UpdateWhiteboard(state);
                    
                   
                }
                else
                    whiteboardPool.RemoveWhiteboard(whiteboardKey);
            }

            // The selected site's board list is re-synced on every rebuild, so boards first
            // registered since the last rebuild appear in it.
            showBoardsForSelectedSite();

            firePropertyChanged(CurrentTimeWhiteboardsProperty.Name);
            firePropertyChanged(AllKnownWhiteboardOwnersAtCurrentTimeProperty.Name);
        }

        private IEnumerable<WhiteboardKey> getKnownWhiteboardsAtTime(TimeSpan time)
        {
            // Distinct uses the key type's default equality, unlike the Comparer used elsewhere in
            // this class.
            return changesByTime.Where(c => c.Key <= time).Select(c => c.Value.WhiteboardKey).Distinct().ToList();
        }

        public WhiteboardPool CurrentTimeWhiteboards { get { return currentTimeWhiteboards; } }
        public WhiteboardKeyCollection AllKnownWhiteboards { get { return allKnownWhiteboards; } }

        // Selected Board / Site

        public event PropertyChangedEventHandler PropertyChanged;

        private void firePropertyChanged(string propName)
        {
            // Outside an update the event is raised at once; during one, the name is queued for
            // EndUpdate instead.
            if (!isUpdating && PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            else if (isUpdating)
                propertiesChangedWhileUpdating.Include(propName);
        }

        public string SelectedSiteLogin
        {
            get { return (string)GetValue(SelectedSiteLoginProperty); }
            set
            {
                SetValue(SelectedSiteLoginProperty, value);
                firePropertyChanged("SelectedSiteLogin");
            }
        }

        private static void handleSelectedSiteLoginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WhiteboardHistoryHelper)d).showBoardsForSelectedSite();
        }

        private void showBoardsForSelectedSite()
        {
            // With no site selected, boardKeys stays null, which makes every current entry a
            // removal and nothing an addition.
            var boardKeys = SelectedSiteLogin != null ? allKnownWhiteboards.Where(wb => wb.OwnerLogin == SelectedSiteLogin) : null;

            // The collection is updated by difference rather than cleared, so boards that remain
            // selected raise no removal or re-add.
            var boardsToRemove = selectedSiteBoards
                .Where(b => boardKeys == null || !boardKeys.Contains(b, WhiteboardKey.Comparer))
                .ToArray();

            var boardsToAdd = boardKeys != null
                ? boardKeys.Where(b => !selectedSiteBoards.Contains(b, WhiteboardKey.Comparer)).ToArray()
                : null;

            foreach (var board in boardsToRemove)
                selectedSiteBoards.Remove(board);

            if (boardsToAdd != null)
            {
                // New boards are added after the ones already present, ordered by
                // calculateBoardOrder; boards with no Show or Modify submission score -1 and come
                // first.
                var boardsOrderedByLastShow = changesByBoard.Where(k => boardsToAdd.Contains(k.Key)).OrderBy(calculateBoardOrder).Select(kvp => kvp.Key).ToList();

                for (var i = 0; i < boardsOrderedByLastShow.Count; i++)
                {
                    var board = boardsOrderedByLastShow[i];
                    selectedSiteBoards.Add(board);
                }
            }


            firePropertyChanged(SelectedSiteBoardsProperty.Name);
        }

        private static double calculateBoardOrder(KeyValuePair<WhiteboardKey, SortedList<TimeSpan, WhiteboardSubmission>> kvp)
        {
            try
            {
                // Takes the earliest Show or Modify submission in time order and uses its state's
                // BoardOrder; First throws when none exists, which is turned into -1.
                var lastFoundShow = kvp.Value.First(submission => submission.Value.WhiteboardAction == WhiteboardAction.Modify || submission.Value.WhiteboardAction == WhiteboardAction.Show);
                return lastFoundShow.Value.WhiteboardState.BoardOrder;
            }
            catch (InvalidOperationException)
            {
                return -1;
            }
        }

        public ObservableCollection<WhiteboardKey> SelectedSiteBoards { get { return selectedSiteBoards; } }

        private static void handleSelectedSiteBoardsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WhiteboardHistoryHelper)d).firePropertyChanged(SelectedSiteBoardsProperty.Name);
        }

        public WhiteboardKey SelectedBoard
        {
            get { return (WhiteboardKey)GetValue(SelectedBoardProperty); }
            set { SetValue(SelectedBoardProperty, value); }
        }

        // Current Time Whiteboards Changed

        private void handleCurrentTimeWhiteboardsChanged()
        {
            showBoardsForSelectedSite();
        }

        // Known all whiteboards owners

        public WhiteboardOwnerCollection AllKnownWhiteboardOwners
        {
            get { return allKnownWhiteboardOwners; }
        }

        public WhiteboardOwnerCollection AllKnownWhiteboardOwnersAtCurrentTime
        {
            get
            {
                // Rebuilt on every read: the same collection instance is cleared and refilled from
                // the owners currently in the pool, with names looked up on each access.
                var logins = currentTimeWhiteboards.GetWhiteboardOwnerLogins();
                allKnownWhiteboardOwnersAtCurrentTime.Clear();
                foreach (var login in logins)
                {
                    var displayName = displayNameLookup.GetDisplayNameForUser(login);
                    allKnownWhiteboardOwnersAtCurrentTime.Add(new WhiteboardOwnerDetails(login, displayName));
                }

                return allKnownWhiteboardOwnersAtCurrentTime;
            }
        }

        public IEnumerable<WhiteboardHistoryViewModeWithName> AvailableTimeViewModes { get { return WhiteboardHistoryViewModeWithName.AllModes; } }

        #endregion

        public void BeginUpdate()
        {
            // Only a flag is set, so calls do not nest; the first EndUpdate ends the update.
            isUpdating = true;
        }

        public void EndUpdate()
        {
            if (isUpdating)
            {
                // The deferred rebuild runs while isUpdating is still true, so its own
                // notifications join the queue and go out in the flush below.
                if (registeredChangesPendingUpdate)
                {
                    updateCurrentTimeWhiteboards();
                    registeredChangesPendingUpdate = false;
                }

                if (propertiesChangedWhileUpdating.Any())
                {
                    foreach (var propName in propertiesChangedWhileUpdating)
                    {
                        if (PropertyChanged != null)
                            PropertyChanged(this, new PropertyChangedEventArgs(propName));
                    }

                    propertiesChangedWhileUpdating.Clear();
                }

                // Cleared last, after the flush, so nothing raised during EndUpdate escapes the
                // queue.
                isUpdating = false;
            }
        }

        public TimeSpan? GetTimeOfInitialState(WhiteboardKey whiteboardKey)
        {
            if (!changesByBoard.ContainsKey(whiteboardKey))
                return null;
            // Earliest submission of any action for the board, including non-Modify ones.
            return changesByBoard[whiteboardKey].Keys.OrderBy(x => x).Min();
        }

        public TimeSpan? GetTimeOfPreviousState(WhiteboardKey whiteboardKey, TimeSpan currentTime)
        {
            if (!changesByBoard.ContainsKey(whiteboardKey))
                return null;

            // Only Modify submissions count as states here; the comparison is strict, so a state
            // exactly at currentTime is skipped and the one before it is returned.
            var times = changesByBoard[whiteboardKey].Where(t => t.Key < currentTime && t.Value.WhiteboardAction == WhiteboardAction.Modify).OrderBy(x => x.Key).Select(x => x.Key).ToList();
            if (!times.Any())
                return null;
            return times.Last();
        }

        public TimeSpan? GetTimeOfNextState(WhiteboardKey whiteboardKey, TimeSpan currentTime)
        {
            if (!changesByBoard.ContainsKey(whiteboardKey))
                return null;

            // Likewise strict: the first Modify submission after currentTime, or null when the
            // board has none later.
            var times = changesByBoard[whiteboardKey].Where(t => t.Key > currentTime && t.Value.WhiteboardAction == WhiteboardAction.Modify).OrderBy(x => x.Key).Select(x => x.Key).ToList();
            if (!times.Any())
                return null;
            return times.First();
        }

        public TimeSpan? GetTimeOfFinalState(WhiteboardKey whiteboardKey)
        {
            if (!changesByBoard.ContainsKey(whiteboardKey))
                return null;
            // Latest Modify submission for the board; null if the board was registered but never
            // modified.
            var changes = changesByBoard[whiteboardKey].Where(x => x.Value.WhiteboardAction == WhiteboardAction.Modify).OrderBy(x => x.Key);
            if (!changes.Any())
                return null;
            return changes.Last().Key;
        }

        public TimeSpan? GetTimeOfLastEditBeforeTime(string userLogin, WhiteboardKey whiteboardInjectKey, TimeSpan maxTimeNotInclusive)
        {
            // Boards match by BoardId, so copies of the same inject owned by different users
            // qualify; a null userLogin accepts every owner.
            Func<WhiteboardKey, bool> isUsersBoardDerivesFromInject = b => (userLogin == null || b.OwnerLogin == userLogin) && b.BoardId == whiteboardInjectKey.BoardId;
            // Searches the global list for non-empty Modify states strictly before the limit; the
            // latest match is passed through RoundUpToNearestMillisecond before return.
            var times = changesByTime.Where(b => b.Key < maxTimeNotInclusive 
                && isUsersBoardDerivesFromInject(b.Value.WhiteboardKey) 
                && b.Value.WhiteboardAction == WhiteboardAction.Modify
                && !b.Value.WhiteboardState.IsEmpty)
                .OrderBy(x => x.Key)
                .Select(x => x.Key);
            if (!times.Any())
                return null;
            
            return times.Max().RoundUpToNearestMillisecond();
        }

        public TimeSpan? GetTimeOfLastEditBeforeTime(TimeSpan maxTimeNotInclusive)
        {
            // When no Modify submission is earlier than the limit, LastOrDefault yields
            // TimeSpan.Zero, so this overload returns zero, not null.
            return changesByTime.Where(x => x.Value.WhiteboardAction == WhiteboardAction.Modify && x.Key < maxTimeNotInclusive).OrderBy(x => x.Key).Select(x => x.Key).LastOrDefault();
        }
    }
}
