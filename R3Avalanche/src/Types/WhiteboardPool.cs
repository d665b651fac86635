using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using ObjectSynchronization;
using R3.Avalanche.Utils;
using System.Linq;
using System.Timers;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Holds two shared maps: owner login to that owner's boards keyed by board Guid, and viewer
    /// login to the key of the board that viewer sees. Public members take SharingController's read
    /// or write lock; the lower-case helpers take no lock and expect the caller to hold one.
    /// </summary>
    [Serializable]
    [SharingModeAttribute(SharingMode.ManualSharing)]
    public class WhiteboardPool : ISharedObject, ISerializable, IDeserializationCallback, IDiffValueType
    {
        /// <summary>
        /// Map of which whiteboards belong to a particular (super) user. 
        /// </summary>
        [SharedField]
        SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>> whiteboardsPerLogin;

        /// <summary>
        /// Map of which whiteboard (if any) a user is currently seeing.
        /// </summary>
        [SharedField]
        SharedDictionary<string, WhiteboardKey> whiteboardVisiblePerLogin;

        /// <summary>
        /// Holds the boards read from a stream that stored them as lists, until OnDeserialization
        /// can key them by Guid.
        /// </summary>
        Dictionary<String, List<WhiteboardState>> backcompatibility_old_type_whiteboards;

        /// <summary>
        /// Event recording state change
        /// </summary>
        public event EventHandler<WhiteboardPoolEventArgs> OnWhiteboardChanged;

        /// <summary>
        /// Event recording state change that have been deferred, so that lots of spurious events are not picked up
        /// </summary>
        public event EventHandler<WhiteboardPoolEventArgs> OnWhiteboardDeferredChanges;

        /// <summary>
        /// Event recording change to the whiteboards that a user (e.g. white) sees.
        /// </summary>
        public event EventHandler<WhiteboardObserversEventArgs> OnWhiteboardObserversChanged;

        public const String WHITEBOARD_POOL_SYNC_ID = "WP";

        ISharingController sharingController = new SimpleSharingController();

        TimeSpan deferredChangeEventsIdlePeriod; // how long do we wait after the last deferred change event before firing any events we've collected
        TimeSpan deferredChangeEventsMaximumBusyPeriod;  // how long since the last fire do we wait at most before firing the events we've collected
        DateTime deferredChangeEventsLastFireTime;       // wall clock time of last deferred change event fired (we can use to impose an upper limit on how long we wait before firing the events we've been collecting)

        Timer pendingBoardChangeEventTimer;
        /// <summary>
        /// Holds the latest arguments per board until the next flush. It is guarded by locking on
        /// the dictionary itself, not by SharingController.
        /// </summary>
        readonly Dictionary<WhiteboardKey, WhiteboardPoolEventArgs> pendingBoardChangeEvents;

        #region Sync

        /// <summary>
        /// Keys into the per-field diff map written by GenerateDiff and read by ApplyDiff, so both
        /// must keep the same values.
        /// </summary>
        const String DIFF_WHITEBOARD_PER_LOGINS = "WBPL";
        const String DIFF_WHITEBOARDVISIBLE_PER_LOGINS = "WBVPL";

        #endregion

        /// <summary>
        /// Constructs an empty Whiteboard pool (not sharable).
        /// </summary>
        public WhiteboardPool()
        {
            whiteboardsPerLogin = new SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>>();
            whiteboardVisiblePerLogin = new SharedDictionary<string, WhiteboardKey>();
            pendingBoardChangeEvents = new Dictionary<WhiteboardKey, WhiteboardPoolEventArgs>();
           
            // By default, deferred events fire after 500 ms without changes, but never more than
            // 1500 ms after the previous flush while changes keep arriving.
            deferredChangeEventsIdlePeriod = TimeSpan.FromMilliseconds( 500 );  // default
            deferredChangeEventsMaximumBusyPeriod = TimeSpan.FromMilliseconds( 1500 ); // default
        }

        /// <summary>
        /// Copy constructor constructs a new Whiteboard pool with a deep copy of the source.
        /// </summary>
        /// <param name="reference">The source Whiteboard pool.</param>
        public WhiteboardPool(WhiteboardPool reference) : this()
        {
            // this() runs first so the pending-event dictionary and default periods exist, and
            // then both shared maps are replaced by copies.
            copyDetailsFrom( reference );
        }   

        ~WhiteboardPool()
        {
            if( pendingBoardChangeEventTimer != null )
            {
                pendingBoardChangeEventTimer.Stop();
                pendingBoardChangeEventTimer.Elapsed -= pendingBoardChangeEventTimer_Elapsed;
                pendingBoardChangeEventTimer.Dispose();
                pendingBoardChangeEventTimer = null;
            }
        }

        /// <summary>
        /// Clones the Whiteboard pool.
        /// </summary>
        /// <returns>The WhiteboardPool that was cloned.</returns>
        public WhiteboardPool Clone()
        {
            using (SharingController.ReadLock())
            {
                return new WhiteboardPool(this);
            }
        }

        /// <summary>
        /// No validation is done here. The limit is compared against the time since the last flush
        /// on every buffered modification.
        /// </summary>
        public TimeSpan DeferredChangeEventsMaximumBusyPeriod
        {
            get { return deferredChangeEventsMaximumBusyPeriod; }
            set { deferredChangeEventsMaximumBusyPeriod = value; }
        }

        /// <summary>
        /// Becomes the timer's Interval, and System.Timers.Timer rejects an interval that is zero
        /// or negative.
        /// </summary>
        public TimeSpan DeferredChangeEventsIdlePeriod
        {
            get { return deferredChangeEventsIdlePeriod; }
            set { deferredChangeEventsIdlePeriod = value; }
        }

        /// <summary>
        /// Gets the logins that have whiteboards associated with them.
        /// </summary>
        /// <returns>The logins that have whiteboards associated with them.</returns>
        public String[] LoginsWithWhiteboards
        {
            get
            {
                using (SharingController.ReadLock())
                {
                    // Copied under the read lock, so the array does not change when owners are
                    // added or removed later.
                    return new List<String>(whiteboardsPerLogin.Keys).ToArray();
                }
            }
        }

        /// <summary>
        /// Gets the whiteboards for a particular user, e.g. the (super) user Dr White.
        /// </summary>
        /// <param name="login">The user login to get whiteboards for.</param>
        /// <returns>The whiteboards for a particular user, or null if there are no whiteboards for that user.</returns>
        public List<WhiteboardState> GetWhiteboardsForUser( String login )
        {
            using (SharingController.ReadLock())
            {
                // Returns copies, so changing them does not alter the pool. An owner with no entry
                // gives null, not an empty list.
                return whiteboardsPerLogin.ContainsKey(login) ? cloneWhiteboardList(whiteboardsPerLogin[login].Values) : null;
            }
        }

        /// <summary>
        /// Gets the whiteboard keys for a particular user, e.g. the (super) user Dr White.
        /// If the user has no white boards, null is returned
        /// </summary>
        /// <param name="login">The user login/login key (normally the supervisor user such as the mythical Dr_White, to get whiteboards for.</param>
        /// <returns>The whiteboards keys for a particular user, or null if there are no whiteboards for that user.</returns>
        public IEnumerable<WhiteboardKey> GetWhiteboardKeysForUser(String login)
        {
            using( SharingController.ReadLock() )
            {
                return whiteboardsPerLogin.ContainsKey( login ) ? whiteboardsPerLogin[ login ].Values.Select( wb => wb.WhiteboardKey ) : null;
            }
        }

        /// <summary>
        /// Gets an available board order for a supervisor login
        /// this takes the higher existing board order for the user and adds 1
        /// if no boards exist yet for the user, 1 is returned, this is the generally pattern for the Avalanche apps
        /// </summary>
        /// <param name="login">The user login/login key (normally the supervisor user such as the mythical Dr_White, to get whiteboards for.</param>
        /// <returns>the available board order</returns>
        public double GetNextAvailableBoardOrderForUser(String login)
        {
            using (SharingController.ReadLock())
            {
                return whiteboardsPerLogin.ContainsKey(login) ? whiteboardsPerLogin[login].Values.Max(w => w.BoardOrder) + 1 : 1;
            }
        }

        /// <summary>
        /// Gets the state of a particular whiteboard, defined by its WhiteboardKey 
        /// </summary>
        /// <param name="key">The unique, immutable, WhiteboardKey which identifies this whiteboard</param>
        /// <returns>The board state, or null if it does not exist.</returns>
        public WhiteboardState GetWhiteboard(WhiteboardKey key)
        {
            using ( SharingController.ReadLock() )
            {
                WhiteboardState state = getWhiteboard( key );
                if( state != null )
                {
                    return new WhiteboardState( state );
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a pointer to a particular whiteboard, and not a clone of it like GetWhiteboard, use with caution, for example only to modify a very specific field of the WhiteboardState, forcing no sync event as usual
        /// </summary>
        /// <param name="key">board key</param>
        /// <returns>the raw whiteboard state</returns>
        private WhiteboardState getWhiteboard(WhiteboardKey key)
        {
            // A key without a value is not looked up. When several boards share the Guid, the
            // first one found is returned.
            if( key.HasValue && whiteboardsPerLogin.ContainsKey( key.OwnerLogin ) )
            {
                IEnumerable<WhiteboardState> boards = whiteboardsPerLogin[ key.OwnerLogin ].Values.Where( f => f.Guid == key.BoardId );
                if( !boards.Any() )
                    return null;
                return boards.First();
            }
            return null;
        }

        /// <summary>
        /// Get all the board states with a particular key (normally only one, but since we support clones now, there could be multiple results)
        /// </summary>
        /// <param name="key">(boardid, ownerlogin) pair</param>
        /// <returns>all whiteboard states, could be more than one for a given key</returns>
        public WhiteboardState[] GetAllWhiteboardState( WhiteboardKey key )
        {
            using ( SharingController.ReadLock() )
            {
                if( key.HasValue && whiteboardsPerLogin.ContainsKey( key.OwnerLogin ) )
                {
                    // Matches on the whole WhiteboardKey rather than only the Guid, and returns
                    // null rather than an empty array when nothing matches.
                    IEnumerable<WhiteboardState> boards = whiteboardsPerLogin[ key.OwnerLogin ].Values.Where( f => f.WhiteboardKey == key );
                    return boards.Any() ? boards.ToArray() : null;
                }
                return null;
            }
        }

        /// <summary>
        /// Checks to see whether the Whiteboard pool contains a key.
        /// </summary>
        /// <param name="key">The whiteboard key.</param>
        /// <returns>True if it contains the whiteboard, false otherwise.</returns>
        public bool ContainsWhiteboard( WhiteboardKey key )
        {
            using (SharingController.ReadLock())
            {
                if( key.HasValue && whiteboardsPerLogin.ContainsKey( key.OwnerLogin ) )
                {
                    return whiteboardsPerLogin[ key.OwnerLogin ].Values.Where( f => f.Guid == key.BoardId ).Any();
                }
                return false;
            }
        }

        protected bool Equals(WhiteboardPool other)
        {
            return Equals(whiteboardsPerLogin, other.whiteboardsPerLogin) && Equals(whiteboardVisiblePerLogin, other.whiteboardVisiblePerLogin);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((WhiteboardPool) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((whiteboardsPerLogin != null ? whiteboardsPerLogin.GetHashCode() : 0) * 397) ^ (whiteboardVisiblePerLogin != null ? whiteboardVisiblePerLogin.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Gets the whiteboards for all users (really only necessary for unit tests)
        /// </summary>
        public IEnumerable<WhiteboardState> AllWhiteboards {
            get
            {
                using (SharingController.ReadLock())
                {
                    // Unlike GetWhiteboardsForUser, this returns the stored instances, not copies.
                    List<WhiteboardState> whiteboardStates = new List<WhiteboardState>();
                    foreach( var login in whiteboardsPerLogin.Keys )
                    {
                        SharedDictionary<Guid, WhiteboardState> whiteboards = whiteboardsPerLogin[login];
                        if( whiteboards != null )
                        {
                            whiteboardStates.AddRange( whiteboards.Values );
                        }
                    }
                    return whiteboardStates;
                }
            }
        }

        /// <summary>
        /// Returns a combination of who owns a whiteboard, and its boardid for each whiteboard in the game
        /// </summary>
        public IEnumerable<WhiteboardKey> AllWhiteboardKeys {
            get
            {
                using (SharingController.ReadLock())
                {
                    List<WhiteboardKey> whiteboardKeys = new List<WhiteboardKey>();
                    foreach( var login in whiteboardsPerLogin.Keys )
                    {
                        SharedDictionary<Guid, WhiteboardState> whiteboards = whiteboardsPerLogin[login];
                        if( whiteboards != null )
                        {
                            foreach( var whiteboardState in whiteboards.Values )
                            {
                                whiteboardKeys.Add( whiteboardState.WhiteboardKey );
                            }
                        }
                    }
                    return whiteboardKeys;
                }
            }
        }

        /// <summary>
        /// For a non-empty owner dictionary, the result is the highest BoardOrder among boards with
        /// the same ParentBoardId, plus 1. Siblings at 1 and 3 plus the new board at -1 give 4. An
        /// owner with no boards gets 1.
        /// </summary>
        private static double getNextBoardOrderValue(Guid sharedParentId, SharedDictionary<Guid, WhiteboardState> owners_boards)
        {
            if (!owners_boards.Any())
            {
                return 1;
            }
            return owners_boards.Values.Where(b => b.ParentBoardId == sharedParentId).Max(b => b.BoardOrder) + 1;
        }

        /// <summary>
        /// Adds a new whiteboard to the white boards pool
        /// </summary>
        /// <param name="board">A new whiteboard to add to to the white board pool</param>
        public void AddBoard(WhiteboardState board)
        {
            using (SharingController.Lock())
            {
                addBoard( board );
            }
        }

        void addBoard(WhiteboardState board)
        {
            string login = board.OwnerLogin;
            if (!whiteboardsPerLogin.ContainsKey(login))
            {
                whiteboardsPerLogin[login] = new SharedDictionary<Guid, WhiteboardState>();
            }

            var owners_boards = whiteboardsPerLogin[login];
            // The board is stored before its order is computed. That way the sibling filter in
            // getNextBoardOrderValue always includes at least this board and never takes Max of an
            // empty sequence. The caller's instance is stored as given, not copied.
            owners_boards.Add(board.Guid, board);

            // nasty but here to provide backwards compatibility for clients that don't set the board order
            if (board.BoardOrder == -1)
            {
                board.BoardOrder = getNextBoardOrderValue(board.ParentBoardId, owners_boards);
            } 

            notifyBoardChanged(null, board, ModificationType.Added);
        }

        /// <summary>
        /// Inserts or updates a whiteboard in the whiteboard pool.
        /// </summary>
        /// <param name="board_state">The desired state of the whiteboard in the whiteboard pool.</param>
        public void UpdateWhiteboard(WhiteboardState board_state)
        {
            using (SharingController.Lock())
            {
                if (String.IsNullOrEmpty(board_state.OwnerLogin))
                {
                    throw new Exception("Whiteboard has no owner");
                }

                // A board with an empty Guid goes through addBoard and is always treated as new.
                if (board_state.Guid == Guid.Empty)
                {
                    addBoard(board_state);
                }
                else
                {
                    string login = board_state.OwnerLogin;
                    if (!whiteboardsPerLogin.ContainsKey(login))
                    {
                        // Owner doesn't exist, create him
                        SharedDictionary<Guid, WhiteboardState> owners_boards = new SharedDictionary<Guid, WhiteboardState>();

                        // nasty but here to provide backwards compatibility for clients that don't set the board order
                        if (board_state.BoardOrder <= 0)
                        {
                            // owners_boards has just been created and is empty, so this always
                            // yields 1.
                            board_state.BoardOrder = getNextBoardOrderValue(Guid.Empty, owners_boards);
                        }

                        owners_boards.Add(board_state.Guid, board_state);
                        whiteboardsPerLogin[login] = owners_boards;

                        notifyBoardChanged(null, board_state, ModificationType.Added);
                    }
                    else
                    {
                        // Owner exists, check the board
                        SharedDictionary<Guid, WhiteboardState> owners_boards = whiteboardsPerLogin[login];

                        if (owners_boards.ContainsKey(board_state.Guid))
                        {
                            // Read before CopyStateFrom, because after the copy the stored caption
                            // already equals the incoming one.
                            bool titleCaptionChanged = board_state.TitleCaption != owners_boards[board_state.Guid].TitleCaption;

                            // An identical incoming state changes nothing and raises no event.
                            if (!Equals(board_state, owners_boards[board_state.Guid]))
                            {
                                // Board exists, update it
                                WhiteboardState previousBoard = owners_boards[board_state.Guid].Clone();
                                owners_boards[board_state.Guid].CopyStateFrom(board_state);
                                notifyBoardChanged(previousBoard, board_state, ModificationType.Modified);
                            }

                            // Boards whose ParentBoardId is this board get a Modified event with
                            // the same instance as before and after. Their own state is unchanged,
                            // but the parent's caption is not.
                            if (titleCaptionChanged)
                            {
                                // notify all whiteboards cloned from this one of the change
                                var cloned_boards = owners_boards.Values.Where(b => b.ParentBoardId == board_state.Guid);
                                foreach( var cloned_board in cloned_boards )
                                {
                                    notifyBoardChanged(cloned_board, cloned_board, ModificationType.Modified);
                                }
                            }

                        }
                        else
                        {
                            // Board doesn't exist, add it
                            owners_boards[board_state.Guid] = board_state;
                            notifyBoardChanged(null, board_state, ModificationType.Added);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a whiteboard from the whiteboard pool
        /// </summary>
        /// <param name="boardKey">The unique (canonically unique) key for the white board to remove</param>
        public void RemoveWhiteboard(WhiteboardKey boardKey)
        {
            using (SharingController.Lock())
            {
                string login = boardKey.OwnerLogin;
                Guid boardId = boardKey.BoardId;
                if (String.IsNullOrEmpty(login))
                {
                    throw new Exception("No owner specified");
                }
                if (boardId == Guid.Empty)
                {
                    throw new Exception("Board numbers are indexed from 1");
                }

                if (whiteboardsPerLogin.ContainsKey(login))
                {
                    SharedDictionary<Guid, WhiteboardState> owners_boards = whiteboardsPerLogin[login];
                    // Owner exists, check the board
                    if (owners_boards.ContainsKey(boardKey.BoardId))
                    {
                        // Board exists, remove it
                        WhiteboardState removedWhiteboard = owners_boards[boardKey.BoardId];
                        owners_boards.Remove(boardKey.BoardId);
                        // An owner entry is dropped with its last board. This keeps the rule that
                        // a listed owner has at least one board, which LoginsWithWhiteboards and
                        // the Max in GetNextAvailableBoardOrderForUser depend on.
                        if (owners_boards.Count == 0)
                        {
                            // Owner has no boards, remove the owner
                            whiteboardsPerLogin.Remove(login);
                        }
                        // Raised after removal, with the removed instance as the before state.
                        notifyBoardChanged(removedWhiteboard, null, ModificationType.Removed);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all whiteboards from the white board pool for a given user
        /// </summary>
        /// <param name="ownerLogin">The login of the user to remove.</param>
        public void RemoveWhiteboardsFor(String ownerLogin)
        {
            using (SharingController.Lock())
            {
                if (String.IsNullOrEmpty(ownerLogin))
                {
                    throw new Exception("No owner specified");
                }
                if (whiteboardsPerLogin.ContainsKey(ownerLogin))
                {
                    SharedDictionary<Guid, WhiteboardState> owners_boards = whiteboardsPerLogin[ownerLogin];
                    if( owners_boards.Any() )
                    {
                        // Copied to a list first so boards can be removed from the dictionary
                        // inside the loop.
                        foreach( var list in owners_boards.Values.ToList() )
                        {
                            owners_boards.Remove( list.WhiteboardKey.BoardId );
                            notifyBoardChanged( list, null, ModificationType.Removed );
                        }
                    }
                    // The owner entry is removed even if it held no boards. Visibility entries
                    // that point at these boards are left as they are.
                    whiteboardsPerLogin.Remove(ownerLogin);
                }
            }
        }

        /// <summary>
        /// Determines whether a Whiteboard exists
        /// </summary>
        /// <param name="boardKey">The whiteboard key which identifies the WhiteboardState</param>
        /// <returns>True if the whiteboard exists, False otherwise.</returns>
        public bool DoesWhiteboardExist(WhiteboardKey boardKey)
        {
            using (SharingController.ReadLock())
            {
                string login = boardKey.OwnerLogin;
                Guid boardId = boardKey.BoardId;
                if (String.IsNullOrEmpty(login))
                {
                    throw new Exception("No owner specified");
                }
                if (boardId == Guid.Empty)
                {
                    throw new Exception("Board id must have a value");
                }
                if (whiteboardsPerLogin.ContainsKey(login))
                {
                    // Owner exists, check the board
                    var boards = whiteboardsPerLogin[login];
                    return boards.ContainsKey(boardKey.BoardId);
                }
                return false; // Owner doesn't exist
            }
        }
        
        /// <summary>
        /// Checks the see whether a white board exists for the owner
        /// </summary>
        /// <param name="ownerLogin">The login of the user to check</param>
        /// <returns>True if the Whiteboard exists, false otherwise.</returns>
        public bool DoesWhiteboardExistForOwner(String ownerLogin)
        {
            using (SharingController.ReadLock())
            {
                if (String.IsNullOrEmpty(ownerLogin))
                {
                    throw new Exception("No owner specified");
                }
                if (whiteboardsPerLogin.ContainsKey(ownerLogin))
                {
                    return whiteboardsPerLogin[ownerLogin].Count > 0;
                }
                return false; // Owner doesn't exist
            }
        }


        /// <summary>
        /// Specifies that a whiteboard should be displayed to all site users.
        /// Raises an event to other observers that the whiteboard(s) observed by users are now starting to change
        /// </summary>
        /// <param name="siteUserLogin">The user login to specify.</param>
        /// <param name="whiteboardKey">The unique key identifying which whiteboard to show.</param>
        public void ShowWhiteboardToSite(String siteUserLogin, WhiteboardKey whiteboardKey)
        {
            bool changed;

            using (SharingController.Lock())
            {
                changed = showWhiteboardToUser(siteUserLogin, whiteboardKey);
            }
            // The observer event is raised only after the write lock has been released.
            if (changed)
            {
                // Notify change
                fireWhiteboardObserversChanged(siteUserLogin);
            }
        }

        /// <summary>
        /// Specifies that a whiteboard should be displayed to a number of site users.
        /// Raises an event to other observers that the whiteboard(s) observed by users are now starting to change
        /// </summary>
        /// <param name="siteUserLogins">The user logins to specify.</param>
        /// <param name="whiteboardKey">The unique key identifying which whiteboard to show.</param>
        public void ShowWhiteboardToSites(IEnumerable<String> siteUserLogins, WhiteboardKey whiteboardKey)
        {
            // Changed logins are gathered under the lock, and their events are raised only once it
            // has been released.
            List<String> changed = new List<String>();
            using (SharingController.Lock())
            {
                if (siteUserLogins != null)
                {
                    foreach (String unit in siteUserLogins)
                    {
                        if (showWhiteboardToUser(unit, whiteboardKey))
                        {
                            changed.Add(unit);
                        }
                    }
                }
            }
            foreach (String unit in changed)
            {
                // Notify change
                fireWhiteboardObserversChanged(unit);
            }
        }

        /// <summary>
        /// Specifies that a white board should be hidden from a particular user
        /// Raises an event to other observers that the whiteboard(s) observed by users are now starting to change
        /// </summary>
        /// <param name="userLogin">The user login to set the whiteboard as hidden for.</param>
        public void HideWhiteboardForUser(String userLogin)
        {
            bool changed;

            using (SharingController.Lock())
            {
                changed = hideWhiteboardsFromUser(userLogin);
            }
            if (changed)
            {
                // Notify change
                fireWhiteboardObserversChanged(userLogin);
            }
        }

        /// <summary>
        /// Specifies that a white boards should be hidden from multiple users
        /// Raises an event to other observers that the whiteboard(s) observed by users are now starting to change
        /// </summary>
        /// <param name="siteUserLogins">The user logins who should have the whiteboard hidden.</param>
        public void HideWhiteboardForUsers(ICollection<String> siteUserLogins)
        {
            // Changed logins are gathered under the lock, and their events are raised only once it
            // has been released.
            List<String> changed = new List<String>();
            using (SharingController.Lock())
            {
                if (siteUserLogins != null)
                {
                    foreach (String unit in siteUserLogins)
                    {
                        if (hideWhiteboardsFromUser(unit))
                        {
                            changed.Add(unit);
                        }
                    }
                }
            }
            foreach (String unit in changed)
            {
                // Notify change
                fireWhiteboardObserversChanged(unit);
            }
        }

        /// <summary>
        /// Checks whether a whiteboard key is currently being shown to a user.
        /// </summary>
        /// <param name="whiteboardKey">The whiteboard key to check.</param>
        /// <param name="userLogin">The user login to check.</param>
        /// <returns>True if the whiteboard key is being shown to the user, false otherwise.</returns>
        public bool IsWhiteboardBeingShownTo(WhiteboardKey whiteboardKey, String userLogin)
        {
            using (SharingController.ReadLock())
            {
                // getWhiteboardKeyVisibleTo returns WhiteboardKey.None for users without an entry,
                // so a key with no value is rejected before any comparison.
                if( !whiteboardKey.HasValue )
                    return false;
                return getWhiteboardKeyVisibleTo( userLogin ) == whiteboardKey;
            }
        }

        /// <summary>
        /// Checks whether a whiteboard key is currently being shown to other sites.
        /// </summary>
        /// <param name="whiteboardKey">The whiteboard key to check.</param>
        /// <param name="siteLogin">The user login to check.</param>
        /// <returns>True if the whiteboard key is being shown to other sites apart from the one specified, false otherwise.</returns>
        public bool IsWhiteboardBeingShownToSitesOtherThan(WhiteboardKey whiteboardKey, String siteLogin)
        {
            using (SharingController.ReadLock())
            {
                ICollection<String> observerLogins = getWhiteboardObserverLogins( whiteboardKey );

                if( observerLogins != null )
                {
                    List<string> loginsList = new List<string>(observerLogins);
                    // observerLogins holds each login once, so a single Remove is enough to
                    // exclude the given site.
                    loginsList.Remove(siteLogin);
                    return loginsList.Count > 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Checks whether a whiteboard key is currently being shown to all sites, or whether at least one site is not showing it.
        /// </summary>
        /// <param name="whiteboardKey">The whiteboard key to check.</param>
        /// <param name="siteUserLogins">The sites to check.</param>
        /// <returns>True if all the sites requested are showing the specified whiteboard key, false if at least one site is not showing it.</returns>
        public bool IsWhiteboardBeingShownToAll(WhiteboardKey whiteboardKey, ICollection<String> siteUserLogins)
        {
            using (SharingController.ReadLock())
            {
                if (siteUserLogins != null)
                {
                    foreach (String login in siteUserLogins)
                    {
                        WhiteboardKey wbId = getWhiteboardKeyVisibleTo(login);
                        // A login with no visible board counts as not showing the key. An empty
                        // collection returns true, because no login fails, while a null collection
                        // returns false.
                        if (!wbId.HasValue || whiteboardKey != wbId)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the whiteboard key currently being displayed to a user.
        /// </summary>
        /// <param name="userLogin">The user login to check.</param>
        /// <returns>The whiteboard key currently being displayed to a user.</returns>
        public WhiteboardKey GetWhiteboardKeyBeingShownTo(String userLogin)
        {
            using (SharingController.ReadLock())
            {
                return getWhiteboardKeyVisibleTo(userLogin);
            }
        }

        /// <summary>
        /// Extracts a the Whiteboard that is currently being displayed to the specified user
        /// </summary>
        /// <param name="userLogin">The login of the user to get the whiteboard from</param>
        /// <returns>The whiteboard currently being displayed to the user, or null if no whiteboard is being displayed to the user.</returns>
        public WhiteboardState GetWhiteboardBeingShownTo(String userLogin)
        {
            using ( SharingController.ReadLock() )
            {
                // get the whiteboard
                WhiteboardKey whiteboardKeyObject = getWhiteboardKeyVisibleTo( userLogin );
                // A visibility entry can still name a board that has since been removed. That case
                // returns null, the same as no entry.
                if( whiteboardKeyObject.HasValue && whiteboardsPerLogin.ContainsKey( whiteboardKeyObject.OwnerLogin ) )
                {
                    SharedDictionary<Guid, WhiteboardState> whiteboardsForOwner = whiteboardsPerLogin[whiteboardKeyObject.OwnerLogin];
                    if( whiteboardsForOwner.ContainsKey( whiteboardKeyObject.BoardId ) )
                    {
                        // got it
                        return new WhiteboardState( whiteboardsForOwner[whiteboardKeyObject.BoardId] );
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the logins of all the observers (e.g. sites) for a whiteboard (as identified by its unique key).
        /// </summary>
        /// <param name="whiteboardKey">The white board key.</param>
        /// <returns>The logins of the observers of a given whiteboard defined by the WhiteboardKey object [where more than one observer can refer to the given whiteboard].</returns>
        public ICollection<String> GetWhiteboardObserverLogins(WhiteboardKey whiteboardKey)
        {
            using (SharingController.ReadLock())
            {
                return getWhiteboardObserverLogins( whiteboardKey );
            }
        }

        /// <summary>
        /// Gets all the owners of all the whiteboard
        /// </summary>
        /// <returns>The logins of the whiteboard owners.</returns>
        public ICollection<string> GetWhiteboardOwnerLogins()
        {
            using (SharingController.ReadLock())
            {
                return getWhiteboardOwnerLogins();
            }
        }

        /// <summary>
        /// Gets the logins of all the observers (e.g. sites) for a whiteboard (as identified by its unique key).
        /// </summary>
        /// <param name="whiteboardKey">The white board key.</param>
        /// <returns>The logins of the observers of a given whiteboard defined by the WhiteboardKey object [where more than one observer can refer to the given whiteboard].</returns>
        private ICollection<String> getWhiteboardObserverLogins(WhiteboardKey whiteboardKey)
        {
            Set<String> observerLogins = new Set<string>();
            foreach( KeyValuePair<string, WhiteboardKey> wbPair in whiteboardVisiblePerLogin )
            {
                if( wbPair.Value == whiteboardKey )
                {
                    observerLogins.Include( wbPair.Key );
                }
            }
            // Returns null rather than an empty collection when no one observes the key, and
            // callers must test for null.
            if( observerLogins.Count > 0 )
            {
                return observerLogins.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Get the logins of all the owners for whiteboards
        /// </summary>
        /// <returns>The logins of the whiteboard owners.</returns>
        private ICollection<string> getWhiteboardOwnerLogins()
        {
            return new List<string>(whiteboardsPerLogin.Keys);
        }

        WhiteboardKey getWhiteboardKeyVisibleTo(string userLogin)
        {
            if (whiteboardVisiblePerLogin.ContainsKey(userLogin))
            {
                return whiteboardVisiblePerLogin[userLogin];
            }
            return WhiteboardKey.None;
        }

        /// <summary>
        /// Specifies that a white board should be displayed to a user, indicated by their login.
        /// </summary>
        /// <param name="siteUserLogin">The user login to display the whiteboard to.</param>
        /// <param name="whiteboardKey">The whiteboard key to display.</param>
        /// <returns>True if the console was changed as a result of this operation, false otherwise</returns>
        bool showWhiteboardToUser(String siteUserLogin, WhiteboardKey whiteboardKey)
        {
            // Only a missing entry or a different key counts as a change. Showing the same board
            // again returns false, so no observer event is raised.
            bool updatedWhiteboardPerLogin = !whiteboardVisiblePerLogin.ContainsKey(siteUserLogin) || whiteboardVisiblePerLogin[siteUserLogin] != whiteboardKey;

            if (updatedWhiteboardPerLogin)
            {
                Devel.LogInfo(String.Format("Whiteboard pool - showing whiteboard {0} to user {1}", whiteboardKey.BoardIdShortVersion, siteUserLogin.Truncate(8)));
                whiteboardVisiblePerLogin[siteUserLogin] = whiteboardKey;
            }
            else
            {
                Devel.LogInfo(String.Format("Whiteboard pool - no update required showing whiteboard {0} to user {1}", whiteboardKey.BoardIdShortVersion, siteUserLogin.Truncate(8)));
            }

            return updatedWhiteboardPerLogin;
        }

        /// <summary>
        /// Stops a white board from being displayed to a user, indicated by their login.
        /// </summary>
        /// <param name="siteUserLogin">The user login to stop displaying the whiteboard to.</param>
        /// <returns>true If the observer set changed as a result of this operation - e.g. if they had a whiteboard in view before, false otherwise </returns>
        bool hideWhiteboardsFromUser(String siteUserLogin)
        {
            // Hiding removes the entry entirely, after which getWhiteboardKeyVisibleTo returns
            // WhiteboardKey.None. Hiding a user who had no entry reports no change.
            bool updatedWhiteboardPerLogin = whiteboardVisiblePerLogin.ContainsKey(siteUserLogin);
            if (updatedWhiteboardPerLogin)
            {
                whiteboardVisiblePerLogin.Remove(siteUserLogin);
            }
            return updatedWhiteboardPerLogin;
        }

        void notifyBoardChanged(WhiteboardState boardBefore, WhiteboardState boardAfter, ModificationType modificationType )
        {
            // A removal has only a before state and an addition only an after state, so the key
            // comes from whichever is present. At least one of the two must be non-null.
            WhiteboardKey key = ( boardBefore ?? boardAfter ).WhiteboardKey;
            WhiteboardPoolEventArgs args = new WhiteboardPoolEventArgs( "TODO", key, modificationType, boardBefore, boardAfter );

            // Every change reaches OnWhiteboardChanged immediately, before the deferred buffering
            // below is considered.
            fireBoardChangedEvent( args );

            // is it a change that can be ignored?
            ensureEventTimerCreated();
            lock (pendingBoardChangeEvents)
            {
                // Removed changes go only to the immediate event. They are never buffered, so
                // OnWhiteboardDeferredChanges is not raised for them.
                if( modificationType == ModificationType.Modified || modificationType == ModificationType.Added )
                {
                    // Keyed by board, so repeated changes to one board within a window collapse
                    // into one deferred event that carries only the latest arguments. Three edits
                    // 100 ms apart produce one deferred event.
                    pendingBoardChangeEvents[boardAfter.WhiteboardKey] = args;

                    // A modification is flushed at once when at least the maximum busy period has
                    // passed since the last flush; otherwise the idle timer is restarted. The last
                    // fire time starts at DateTime.MinValue, so the first modification after
                    // construction always flushes at once. With the defaults of 500 ms and 1500
                    // ms, edits every 200 ms keep restarting the timer, and the first edit at
                    // least 1500 ms after the last flush forces a flush. An Added always flushes,
                    // and the flush includes every other board's pending modification.
                    if( DateTime.UtcNow - deferredChangeEventsLastFireTime >= deferredChangeEventsMaximumBusyPeriod || modificationType == ModificationType.Added )
                    {
                        fireDeferredChangeEvents();
                    }
                    else
                    {
                        restartPendingBoardChangeEventTimer();
                    }
                }
            }
        }

        void ensureEventTimerCreated()
        {
            // NOTE: only create the timer for the deferred change event if subscribers are interested in these particular events
            if( OnWhiteboardDeferredChanges != null && pendingBoardChangeEventTimer == null )
            {
                // AutoReset is false, so each Start gives a single Elapsed. The 3000 ms interval
                // is replaced by the idle period before every Start.
                pendingBoardChangeEventTimer = new Timer(3000);
                pendingBoardChangeEventTimer.AutoReset = false;
                pendingBoardChangeEventTimer.Elapsed += pendingBoardChangeEventTimer_Elapsed;
            }
        }

        void fireBoardChangedEvent( WhiteboardPoolEventArgs args )
        {
            // When synchronous, handlers run on the calling thread. Every caller of
            // notifyBoardChanged holds the write lock, so a slow handler holds up all other pool
            // calls until it returns.
            if (RaiseChangedEventsSynchronously)
            {
                OnWhiteboardChanged?.Invoke(null, args);
            }
            else
            {
                // NOTE: asynchronous version (don't wait for callbacks to finish)
                Task.Run(() => OnWhiteboardChanged?.Invoke(null, args));
            }
        }

        /// <summary>
        /// Kick off another thread to fire those the deferred board changed event that's pending.
        /// </summary>
        /// <param name="args">The arguments for the event</param>
        void fireDeferredBoardChangedEventNow( WhiteboardPoolEventArgs args )
        {
            ThreadPoolInvoker.Queue(
                () =>
                    {
                        // The handler is read when the queued work runs, not when it was queued. A
                        // subscriber added in between still receives the event.
                        if( OnWhiteboardDeferredChanges != null )
                        {
                            var callback = OnWhiteboardDeferredChanges;
                            callback(null, args);
                        }
                    }
                );
        }

        private void restartPendingBoardChangeEventTimer()
        {
            if (pendingBoardChangeEventTimer != null)
            {
                // Stopping and starting again restarts the countdown, so the timer only elapses
                // after a full idle period with no further modification.
                pendingBoardChangeEventTimer.Stop();

                // set the new deferred event timer count down period, such that if there are no writes to the white board pool in that window, the events will be fired 
                pendingBoardChangeEventTimer.Interval = deferredChangeEventsIdlePeriod.TotalMilliseconds;

                pendingBoardChangeEventTimer.Start();
            }
        }
        
        private void pendingBoardChangeEventTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            fireDeferredChangeEvents();
        }

        private void fireDeferredChangeEvents()
        {
            // This is the same lock that notifyBoardChanged holds when it calls here. Monitor
            // locks are re-entrant, so that nested entry proceeds on the same thread, while the
            // timer thread waits for the lock.
            lock( pendingBoardChangeEvents )
            {
                foreach( KeyValuePair<WhiteboardKey, WhiteboardPoolEventArgs> pair in pendingBoardChangeEvents )
                {
                    fireDeferredBoardChangedEventNow( pair.Value );
                }
                pendingBoardChangeEvents.Clear();

                // note when fired, since there may be an maximum amount of time we're prepared to wait before writes to whiteboad pool become seen by users... that is, no use waiting forever for the reads to quiesce if they are always busy generating new events to query the whiteboard pool
                deferredChangeEventsLastFireTime = DateTime.UtcNow;

                if (pendingBoardChangeEventTimer != null)
                {
                    // Stops a countdown that may still be running after an early flush, so it does
                    // not fire again for events already sent.
                    pendingBoardChangeEventTimer.Stop();
                }
            }
        }

        void fireWhiteboardObserversChanged(String observerLogin)
        {
            WhiteboardObserversEventArgs args = new WhiteboardObserversEventArgs(observerLogin);
            // Observer events are always raised on another task, whatever
            // RaiseChangedEventsSynchronously says.
            Task.Run(() =>
                {
                    // Events called asynchronously, so that it calls back asynchronously back to the server
                    WhiteboardObserversEventArgs local = args;

                    if (OnWhiteboardObserversChanged != null)
                    {
                        var callback = OnWhiteboardObserversChanged;
                        callback(null, local);
                    }
                });
        }
        #region Serialization

        /// <summary>
        /// Constructs a Whiteboard pool using serialized data.
        /// </summary>
        /// <param name="original_info">The deserialized info.</param>
        /// <param name="context">The serialization context.</param>
        protected WhiteboardPool(SerializationInfo original_info, StreamingContext context)
        {
            try
            {
                var info = Versioning.GetDeserializer(original_info, context, typeof(WhiteboardPool));
                whiteboardsPerLogin = (SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>>)
                                      info.GetValue("WhiteboardPool_whiteboardsPerLogin", typeof(SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>>));
                if( whiteboardsPerLogin == null )
                {
                    // legacy support for previous version of Whiteboard pool (where guid keyed dictionaries where not required)
                    backcompatibility_old_type_whiteboards = (Dictionary<String, List<WhiteboardState>>)info.GetValue( "whiteboardsPerLogin", typeof( Dictionary<string, List<WhiteboardState>> ) );
                    whiteboardsPerLogin = new SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>>();
                }
                // A stream without the visibility entry yields an empty visibility map.
                whiteboardVisiblePerLogin = (SharedDictionary<string, WhiteboardKey>)
                                                info.GetValue("WhiteboardPool_whiteboardVisiblePerLogin", typeof(SharedDictionary<string, WhiteboardKey>), new SharedDictionary<string, WhiteboardKey>());
            }
            catch (Exception)
            {
                whiteboardsPerLogin = new SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>>();
                whiteboardVisiblePerLogin = new SharedDictionary<string, WhiteboardKey>();
            }
        }

        /// <summary>
        /// Runs after the whole object graph is deserialized, when the legacy dictionary is filled
        /// and each legacy board's Guid can be read.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            if (backcompatibility_old_type_whiteboards != null)
            {
                backcompatibility_old_type_whiteboards.OnDeserialization(sender);
                foreach( var login_pair in backcompatibility_old_type_whiteboards )
                {
                    SharedDictionary<Guid, WhiteboardState> owners_boards = new SharedDictionary<Guid, WhiteboardState>();
                    foreach( var board in login_pair.Value )
                    {
                        owners_boards[board.Guid] = board;
                    }
                    whiteboardsPerLogin[login_pair.Key] = owners_boards;
                }
                backcompatibility_old_type_whiteboards = null;
            }
        }

        /// <summary>
        /// Populates a SerializationInfo object required for serialization.
        /// </summary>
        /// <param name="original_info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            var info = Versioning.GetSerializer(original_info, context, typeof(WhiteboardPool));
            // These names must match the ones read back in the deserialization constructor.
            info.AddValue("WhiteboardPool_whiteboardsPerLogin", whiteboardsPerLogin);
            info.AddValue("WhiteboardPool_whiteboardVisiblePerLogin", whiteboardVisiblePerLogin);
        }

        #endregion

        public void CopyDetailsFrom( WhiteboardPool reference )
        {
            using (SharingController.Lock())
            {
                // Every current board is reported as Removed and every copied board as Added,
                // never as Modified. Visibility changes made by the copy raise no observer event.
                foreach( var login_pair in whiteboardsPerLogin ) {
                    foreach( var whiteboard in login_pair.Value.Values ) {
                        notifyBoardChanged(whiteboard, null, ModificationType.Removed);
                    }
                }

                copyDetailsFrom( reference );

                foreach( var login_pair in whiteboardsPerLogin ) {
                    foreach( var whiteboard in login_pair.Value.Values ) {
                        notifyBoardChanged( null, whiteboard, ModificationType.Added );
                    }
                }
            }
        }

        /// <summary>
        /// Private routine to copy details.
        /// </summary>
        /// <param name="reference">The pool to copy from.</param>
        private void copyDetailsFrom( WhiteboardPool reference )
        {
            // Boards are deep-copied through the WhiteboardState copy constructor. The visibility
            // map is a new dictionary holding the same keys.
            whiteboardsPerLogin = new SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>>();
            foreach (var login_pair in reference.whiteboardsPerLogin)
            {
                var cloned_owners_boards = cloneOwnerWhiteboardDictionary(login_pair.Value);
                whiteboardsPerLogin[login_pair.Key] = cloned_owners_boards;
            }
            whiteboardVisiblePerLogin = new SharedDictionary<string, WhiteboardKey>(reference.whiteboardVisiblePerLogin);
        }

        /// <summary>
        /// Clones the states in a dictionary in to a new producing a dictionary of cloned states.
        /// </summary>
        /// <param name="list">The list to copy from.</param>
        /// <returns>The clone.</returns>
        static SharedDictionary<Guid, WhiteboardState> cloneOwnerWhiteboardDictionary(IEnumerable<KeyValuePair<Guid, WhiteboardState>> list)
        {
            SharedDictionary<Guid, WhiteboardState> clone = new SharedDictionary<Guid, WhiteboardState>();
            foreach( KeyValuePair<Guid, WhiteboardState> pair in list )
            {
                clone.Add( pair.Key, new WhiteboardState( pair.Value ) );
            }
            return clone;
        }

        /// <summary>
        /// Clones the states in a list in to a new list of cloned states.
        /// </summary>
        /// <param name="list">The list to copy from.</param>
        /// <returns>The clone.</returns>
        static List<WhiteboardState> cloneWhiteboardList(IEnumerable<WhiteboardState> list)
        {
            var clone = new List<WhiteboardState>();
            foreach (var whiteboardState in list)
            {
                clone.Add(new WhiteboardState(whiteboardState));
            }
            return clone;
        }

        /// <summary>
        /// Controller that syncronizes access to this shared object.
        /// </summary>
        public ISharingController SharingController {
            get { return sharingController; }
            set { sharingController = value; }
        }

        /// <summary>
        /// RaiseChangedEventsSynchronously hides the WhiteboardPool interface to decide to raise update callbacks synchronously, or not
        /// NOTE: Setting this to TRUE will find callback exceptions with its exception chain intact, but to setting it to TRUE could mean that some callbacks on the Whiteboard pool block all other callbacks/API calls in interesting ways, until the callback returns
        /// </summary>
        public bool RaiseChangedEventsSynchronously
        {
            // Defaults to false, so change events are raised on separate tasks unless this is set.
            get;
            set;
        }

        /// <summary>
        /// Resolves sync conflicts between local and remote states of the whiteboard pool.
        /// </summary>
        public class WhiteboardPoolConflictResolver : ISharedObjectConflictResolver
        {
            /// <summary>
            /// Merges uncommitted local changes of the whiteboard pool with its current state and applies the result.
            /// </summary>
            /// <param name="sharedObject">the whiteboard pool holding the current state</param>
            /// <param name="changeDescriptions">descriptions of the changes</param>
            /// <param name="oldBaseState">previous base state</param>
            /// <param name="uncommitedChanges">uncommitted modifications to base state (e.g. local modifications)</param>
            public void ResolvesConflict(ISharedObject sharedObject, List<string> changeDescriptions, Dictionary< string, object > oldBaseState, Dictionary< string, object > uncommitedChanges)
            {
                // Only fields present in uncommitedChanges are merged. The string keys are the
                // field names that HandleSyncFieldUpdated looks up, so both places must use the
                // same spelling.
                WhiteboardPool whiteboard = (WhiteboardPool)sharedObject;
                Dictionary<string, object> toResolve = new Dictionary<string, object>();

                // the console's whiteboards to show data structure
                if (uncommitedChanges.ContainsKey("whiteboardsPerLogin"))
                {
                    // (login -> SharedDictionary< Guid, { taskId, bundleId } > )
                    SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>> whiteboardsPerLoginRes = new SharedDictionary<String, SharedDictionary<Guid, WhiteboardState>>(resolveWhiteboardsPerLogin(whiteboard, oldBaseState, uncommitedChanges));
                    toResolve["whiteboardsPerLogin"] = whiteboardsPerLoginRes;
                }

                // the which console is being shown data structure
                if (uncommitedChanges.ContainsKey("whiteboardVisiblePerLogin"))
                {
                    // (login -> bundleId)
                    SharedDictionary<string, WhiteboardKey> whiteboardVisiblePerLoginRes =
                        resolvesWhiteboardsVisibility(whiteboard, oldBaseState, uncommitedChanges);
                    toResolve["whiteboardVisiblePerLogin"] = whiteboardVisiblePerLoginRes;
                }

                if (toResolve.Count > 0)
                {
                    // The merge is applied through HandleSyncFieldUpdated, so it raises the same
                    // board and observer events as an incoming sync.
                    whiteboard.HandleSyncFieldUpdated(toResolve);
                }
            }

            /// <summary>
            /// Resolves the conflicting values stored in the whiteboard visibility dictionary - e.g. which whiteboard a login sees
            /// </summary>
            /// <param name="whiteboard">the whiteboard pool holding the current state</param>
            /// <param name="oldBaseState">previous base state</param>
            /// <param name="uncommitedChanges">uncommitted local modifications</param>
            /// <returns>the merged visibility dictionary</returns>
            static SharedDictionary<string, WhiteboardKey> resolvesWhiteboardsVisibility(WhiteboardPool whiteboard, IDictionary< string, object > oldBaseState, IDictionary< string, object > uncommitedChanges)
            {
                SharedDictionary<string, WhiteboardKey> oldWhiteboardVisible = (SharedDictionary<string, WhiteboardKey>)oldBaseState["whiteboardVisiblePerLogin"];
                SharedDictionary<string, WhiteboardKey> localWhiteboardVisible = (SharedDictionary<string, WhiteboardKey>)uncommitedChanges["whiteboardVisiblePerLogin"];
                SharedDictionary<string, WhiteboardKey> newWhiteboardVisible = whiteboard.whiteboardVisiblePerLogin;

                return new SharedDictionary< string, WhiteboardKey >( SyncUtilsPlus.MergeDictionary( oldWhiteboardVisible, localWhiteboardVisible, newWhiteboardVisible, null ) );
            }

            static IDictionary<string, SharedDictionary<Guid, WhiteboardState>> resolveWhiteboardsPerLogin(WhiteboardPool whiteboard, IDictionary< string, object > oldBaseState, IDictionary< string, object > uncommitedChanges)
            {
                var newWhiteboardsPerLogin = whiteboard.whiteboardsPerLogin;
                SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>> oldWhiteboardsPerLogin = (SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>>)oldBaseState["whiteboardsPerLogin"];
                SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>> localWhiteboardsPerLogin = (SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>>)uncommitedChanges["whiteboardsPerLogin"];

                return SyncUtilsPlus.MergeDictionary(oldWhiteboardsPerLogin, localWhiteboardsPerLogin, newWhiteboardsPerLogin, resolveList);
            }

            /// <summary>
            /// A missing or null owner dictionary on any side is treated as empty, so the merge
            /// always has three dictionaries to compare.
            /// </summary>
            static NullableValue<SharedDictionary<Guid, WhiteboardState>> resolveList(NullableValue<SharedDictionary<Guid, WhiteboardState>> oldValue, NullableValue<SharedDictionary<Guid, WhiteboardState>> uncommittedValue, NullableValue<SharedDictionary<Guid, WhiteboardState>> newValue)
            {
                SharedDictionary<Guid, WhiteboardState> oldList = new SharedDictionary<Guid, WhiteboardState>();
                SharedDictionary<Guid, WhiteboardState> uncommittedList = new SharedDictionary<Guid, WhiteboardState>();
                SharedDictionary<Guid, WhiteboardState> newList = new SharedDictionary<Guid, WhiteboardState>();
                if (oldValue.HasValue)
                {
                    oldList = oldValue.Value ?? new SharedDictionary<Guid, WhiteboardState>();
                }
                if (uncommittedValue.HasValue)
                {
                    uncommittedList = uncommittedValue.Value ?? new SharedDictionary<Guid, WhiteboardState>();
                }
                if (newValue.HasValue)
                {
                    newList = newValue.Value ?? new SharedDictionary<Guid, WhiteboardState>();
                }

                return new NullableValue<SharedDictionary<Guid, WhiteboardState>>( new SharedDictionary< Guid, WhiteboardState >(SyncUtilsPlus.MergeDictionary(oldList, uncommittedList, newList, resolveWhiteboardState)) );
            }

            static NullableValue<WhiteboardState> resolveWhiteboardState(NullableValue<WhiteboardState> oldValue, NullableValue<WhiteboardState> uncommittedValue, NullableValue<WhiteboardState> newValue)
            {
                // default to using new value
                NullableValue<WhiteboardState> winner = null;
                // Board-level fields come from the new value when there is one. Otherwise they
                // come from the local value, so a board that is gone remotely but still present
                // locally is kept. Items are merged separately below.
                if (newValue.HasValue)
                {
                    winner = newValue;
                }
                else if (uncommittedValue.HasValue)
                {
                    winner = uncommittedValue;
                }

                // With neither a new nor a local value, the board is treated as deleted.
                if (winner == null || !winner.HasValue)
                {
                    // item is being deleted
                    return new NullableValue<WhiteboardState>();
                }

                // The winning board's owner decides which side wins for each item.
                string owner_login = winner.Value.OwnerLogin;
                Dictionary<Guid, IWhiteboardItem> oldItemsByGuid = new Dictionary<Guid, IWhiteboardItem>();
                Dictionary<Guid, IWhiteboardItem> uncommittedItemsByGuid = new Dictionary<Guid, IWhiteboardItem>();
                Dictionary<Guid, IWhiteboardItem> newItemsByGuid = new Dictionary<Guid, IWhiteboardItem>();
                if (oldValue.HasValue)
                {
                    oldItemsByGuid = oldValue.Value.ItemsByGuid ?? new Dictionary<Guid, IWhiteboardItem>();
                }
                if (uncommittedValue.HasValue)
                {
                    uncommittedItemsByGuid = uncommittedValue.Value.ItemsByGuid ?? new Dictionary<Guid, IWhiteboardItem>();
                }
                if (newValue.HasValue)
                {
                    newItemsByGuid = newValue.Value.ItemsByGuid ?? new Dictionary<Guid, IWhiteboardItem>();
                }

                var itemsToChooseFrom = SyncUtilsPlus.MergeDictionary(oldItemsByGuid, uncommittedItemsByGuid, newItemsByGuid, (NullableValue<IWhiteboardItem> old_val, NullableValue<IWhiteboardItem> uncommitted_val, NullableValue<IWhiteboardItem> new_val) => {
                    return resolveWhiteboardItem(old_val, uncommitted_val, new_val, owner_login);
                });

                // The winner is copied and its items are replaced by the merged set, so neither
                // input state is changed.
                WhiteboardState winningWhiteboard = new WhiteboardState(winner.Value);
                
                winningWhiteboard.items.Clear();
                
                foreach (var item in itemsToChooseFrom)
                {
                    winningWhiteboard.items[item.Key] = item.Value;
                }

                return new NullableValue<WhiteboardState>(winningWhiteboard);
            }

            static NullableValue<IWhiteboardItem> resolveWhiteboardItem(NullableValue<IWhiteboardItem> oldValue, NullableValue<IWhiteboardItem> uncommittedValue, NullableValue<IWhiteboardItem> newValue, string ownerLogin)
            {
                // Ownership of an item is judged from the CreatedBy of the base value, or of the
                // value that exists when there is no base value. Items the owner created keep
                // local edits; anyone else's items take the new value.
                IWhiteboardItem baseItem = oldValue.HasValue ? oldValue.Value : uncommittedValue.HasValue ? uncommittedValue.Value : newValue.HasValue ? newValue.Value : null;
                bool createdByOwner = baseItem != null && baseItem.CreatedBy == ownerLogin;
                if (uncommittedValue.HasValue && !newValue.HasValue)
                {
                    // only a local value exists, keep it only if the item was created by the owner
                    if (createdByOwner)
                    {
                        return uncommittedValue;
                    }
                    return null;
                }
                else if (!uncommittedValue.HasValue && newValue.HasValue)
                {
                    // only the new value exists, keep it unless the item was created by the owner
                    if (createdByOwner)
                    {
                        return null;
                    }
                    return newValue;
                }
                else if (uncommittedValue.HasValue && newValue.HasValue)
                {
                    if (createdByOwner)
                    {
                        // Owner's own item, the local edit wins
                        return uncommittedValue;
                    }
                    else
                    {
                        // Someone else's item, the new value wins
                        return newValue;
                    }
                }
                else if (newValue.HasValue)
                {
                    return newValue;
                }
                else
                {
                    // Item was deleted both offline and online, we're
                    // happy to let the new one go
                    return null;
                }
            }
        }

        #region Sync

        /// <summary>
        /// Handles an event fired when a shared object's field has been updated.
        /// </summary>
        /// <param name="states">A dictionary containing the names of the fields that were updated -> the object's new field value</param>
        public void HandleSyncFieldUpdated(Dictionary<string, object> states)
        {
            if (states.ContainsKey("whiteboardsPerLogin"))
            {
                var whiteboardsPerLoginTmp = (SharedDictionary<string, SharedDictionary<Guid, WhiteboardState>>)states["whiteboardsPerLogin"];

                Dictionary<string, SharedDictionary<Guid, WhiteboardState>> removed;
                Dictionary<string, ChangedValues<SharedDictionary<Guid, WhiteboardState>>> modified;
                Dictionary<string, SharedDictionary<Guid, WhiteboardState>> added;
                // The diff is taken against the current map before the field is replaced. Owners
                // present on both sides are diffed again per board, so events name individual
                // boards.
                StructureUtils.CalculateDiff(whiteboardsPerLogin, whiteboardsPerLoginTmp, out added, out modified, out removed);

                List<WhiteboardState> boardsAdded = new List<WhiteboardState>();
                List<ChangedValues<WhiteboardState>> boardsModified = new List<ChangedValues<WhiteboardState> >();
                List<WhiteboardState> boardsRemoved = new List<WhiteboardState>();

                foreach (var sharedDictionary in added.Values)
                {
                    boardsAdded.AddRange( sharedDictionary.Values );
                }
                foreach (var sharedDictionary in removed.Values)
                {
                    boardsRemoved.AddRange( sharedDictionary.Values );
                }
                foreach (var changedDictionary in modified)
                {
                    var list = changedDictionary.Value;
                    Dictionary<Guid, WhiteboardState> remainingAdded;
                    Dictionary<Guid, ChangedValues<WhiteboardState>> remainingChanged;
                    Dictionary<Guid, WhiteboardState> remainingRemoved;
                    StructureUtils.CalculateDiff(list.OldValue, list.NewValue, out remainingAdded, out remainingChanged, out remainingRemoved);
                    boardsAdded.AddRange( remainingAdded.Values );
                    boardsRemoved.AddRange( remainingRemoved.Values );
                    boardsModified.AddRange(remainingChanged.Values);
                }

                // The field is replaced before any event is raised, so handlers that query the
                // pool see the new state.
                whiteboardsPerLogin = whiteboardsPerLoginTmp;

                // Events are raised in the order Added, Modified, Removed, each going through
                // notifyBoardChanged and so through the deferred buffering.
                boardsAdded.ForEach(whiteboard => notifyBoardChanged(null, whiteboard, ModificationType.Added));
                boardsModified.ForEach(whiteboardChange => notifyBoardChanged(whiteboardChange.OldValue, whiteboardChange.NewValue, ModificationType.Modified));
                boardsRemoved.ForEach(whiteboard => notifyBoardChanged(whiteboard, null, ModificationType.Removed));
            }

            if (states.ContainsKey("whiteboardVisiblePerLogin"))
            {
                SharedDictionary<String, WhiteboardKey> whiteboardVisiblePerLoginTmp = (SharedDictionary<String, WhiteboardKey>)states["whiteboardVisiblePerLogin"];

                // get the added, removed and modified
                Dictionary<string, WhiteboardKey> removed;
                Dictionary<string, ChangedValues<WhiteboardKey>> modified;
                Dictionary<string, WhiteboardKey> added;
                StructureUtils.CalculateDiff(whiteboardVisiblePerLogin, whiteboardVisiblePerLoginTmp, out removed, out modified, out added);

                // translate the state
                SyncUtils.FillState("whiteboardVisiblePerLogin", states, ref whiteboardVisiblePerLogin);
                // Observer events are raised only when at least one login was added, changed or
                // removed.
                if( removed.Count + modified.Count + added.Count > 0 )
                {
                    // The set merges logins that appear in more than one group, so each login gets
                    // one event.
                    Set<string> observerLogins = new Set<string>();
                    observerLogins.Include( removed.Keys );
                    observerLogins.Include( modified.Keys );
                    observerLogins.Include( added.Keys );

                    // fire events, but only for things that have actually changed
                    foreach( String observerLogin in observerLogins )
                    {
                        getWhiteboardKeyVisibleTo( observerLogin );
                        fireWhiteboardObserversChanged( observerLogin );
                    }                        
                }
            }
        }

        /// <summary>
        /// Handles an event fired when a shared object has been unsubscribed from on the client side, after being synced.
        /// </summary>
        public void HandleSyncObjectUnsubscribed()
        {
        }

        /// <summary>
        /// Generates a Diff that encapsulates the difference between a dictionary and a modified version of it.
        /// </summary>
        /// <param name="diffGenerator">The IDiffGenerator to use to create a diff.</param>
        /// <param name="customSerializerGroup">The ICustomSerializerGroup to use during serialization.</param>
        /// <param name="toValue">The Dictionary to create a diff with.</param>
        /// <param name="result">The byte array diff that was generated.</param>
        /// <returns>True if a diff was generated, false otherwise.</returns>
        public bool GenerateDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, object toValue, out byte[] result)
        {
            // Both maps must produce a diff. If either fails, no result is produced and false is
            // returned.
            WhiteboardPool whiteboardPool = (WhiteboardPool)toValue;

            Dictionary<String, byte[]> diffs = new Dictionary<String, byte[]>();

            // If we have a diff method then we can generate the byte array from it
            byte[] whiteboardPerLoginDiff;
            if (InternalSyncObjectUtils.GenerateDiffForDictionary(diffGenerator, customSerializerGroup, whiteboardsPerLogin, whiteboardPool.whiteboardsPerLogin, out whiteboardPerLoginDiff) == false)
            {
                result = null;
                return false;
            }

            byte[] whiteboardVisiblePerLoginDiff;
            if (InternalSyncObjectUtils.GenerateDiffForDictionary(diffGenerator, customSerializerGroup, whiteboardVisiblePerLogin, whiteboardPool.whiteboardVisiblePerLogin, out whiteboardVisiblePerLoginDiff) == false)
            {
                result = null;
                return false;
            }

            // Stored under the DIFF_ keys that ApplyDiff reads back. The Dictionary indexer there
            // throws when either key is absent.
            diffs[DIFF_WHITEBOARD_PER_LOGINS] = whiteboardPerLoginDiff;
            diffs[DIFF_WHITEBOARDVISIBLE_PER_LOGINS] = whiteboardVisiblePerLoginDiff;
            result = ProtoSerializerUtils.ToByteArray(diffs);

            return true;
        }

        /// <summary>
        /// Applies a diff to a shared dictionary and returns the resulting state.
        /// </summary>
        /// <param name="diffGenerator">The IDiffGenerator to use to apply a diff to the dictionary.</param>
        /// <param name="customSerializerGroup">The ICustomSerializerGroup to use during deserialization.</param>
        /// <param name="diff">The diff to apply to the dictionary.</param>
        /// <returns>The resulting state of the dictionary after applying the diff.</returns>
        public object ApplyDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, byte[] diff)
        {
            Dictionary<String, byte[]> diffs = ProtoSerializerUtils.FromByteArray<Dictionary<String, byte[]>>(diff);
            byte[] whiteboardsPerLoginDiff = diffs[DIFF_WHITEBOARD_PER_LOGINS];
            byte[] whiteboardVisiblePerLoginDiff = diffs[DIFF_WHITEBOARDVISIBLE_PER_LOGINS];

            Dictionary<string, SharedDictionary<Guid, WhiteboardState>> resultingWhiteboardsPerLogin = InternalSyncObjectUtils.ApplyDiffToDictionary(diffGenerator, customSerializerGroup, whiteboardsPerLogin, whiteboardsPerLoginDiff);

            Dictionary<string, WhiteboardKey> resultingWhiteboardVisiblePerLogin = InternalSyncObjectUtils.ApplyDiffToDictionary(diffGenerator, customSerializerGroup, whiteboardVisiblePerLogin, whiteboardVisiblePerLoginDiff);
            
            // Recreate the object after applying the diff
            return new WhiteboardPool
                            {
                            whiteboardsPerLogin = new SharedDictionary< string, SharedDictionary< Guid, WhiteboardState > >(resultingWhiteboardsPerLogin),
                            whiteboardVisiblePerLogin = new SharedDictionary< string, WhiteboardKey >(resultingWhiteboardVisiblePerLogin)
                            };
        }
        #endregion

        public IWhiteboardItem GetWhiteboardItem(WhiteboardKey key, Guid whiteboardItemId)
        {
            using (SharingController.ReadLock())
            {
                WhiteboardState state = getWhiteboard(key);
                if (state != null)
                {
                    IWhiteboardItem item = state.GetItem(whiteboardItemId);
                    if (item != null)
                    {
                        // The item is cloned so the caller cannot change the stored board through
                        // it.
                        return item.Clone();
                    }
                }
                return null;
            }
        }
    }
}
