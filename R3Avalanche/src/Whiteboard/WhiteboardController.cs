/*
 * Acts as the single entry point between whiteboard screens and the WhiteboardPool that holds
 * board state. It keeps a list of known sites, rebuilds it whenever the host reports a change in
 * connected users, and re-raises pool and image-provider events as its own events, with
 * weak-listener helpers for each. Item, stroke, title and removal edits go through a
 * CommandManager kept per board, so they can be undone and redone. Adding, duplicating,
 * continuing, trashing, showing and hiding boards go straight to the pool and bypass that history.
 * The remaining members turn board state into numbers, titles, descriptions, slide transitions and
 * badge details for display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows;

namespace R3.Avalanche.Whiteboard
{
    public class WhiteboardController : INotifyPropertyChanged
    {
        /// <summary>
        /// One instance for the controller's whole life: updateKnownSites clears and refills it in
        /// place, so anything bound through KnownSites keeps a valid reference.
        /// </summary>
        private readonly WhiteboardOwnerCollection knownSites = new WhiteboardOwnerCollection();
        /// <summary>
        /// Holds all board state. Lookups, and every change that is not undoable, are sent straight
        /// to it.
        /// </summary>
        internal WhiteboardPool whiteboardPool;
        /// <summary>
        /// Undo and redo histories keyed by board. Entries are created lazily by
        /// getCommandManagerForWhiteboard, and only when an edit is requested. Queries such as
        /// CanUndo never add one.
        /// </summary>
        private Dictionary<WhiteboardKey, CommandManager> commandManagerPerWhiteboard;
        /// <summary>
        /// Several methods check this for null and fall back to "No Sites Known". updateKnownSites
        /// calls it unchecked, though, so it must be set whenever there are logins to list,
        /// including during construction.
        /// </summary>
        private IDisplayNameLookup displayNameLookup;
        /// <summary>
        /// Optional. When it is null, known sites come from the pool's board owners, UserLogin is
        /// "", and the badge methods return Transparent or "".
        /// </summary>
        private IWhiteboardControllerHost hostSystem;
        private IWhiteboardImageProvider imageProvider;
        private IWhiteboardSiteInfoProvider siteInfoProvider;
        /// <summary>
        /// Used both as the name of every CommandManager and as the executor argument passed to
        /// each ExecuteCommand call.
        /// </summary>
        private const string EXECUTOR_ID = "WhiteboardController";

        public WhiteboardController(WhiteboardPool whiteboardPool, IDisplayNameLookup displayNameLookup, IWhiteboardControllerHost hostSystem, IWhiteboardImageProvider imageProvider, IWhiteboardSiteInfoProvider siteInfoProvider)
        {
            // If wiring fails, the exception is passed to
            // ExceptionUtils.ThrowWithOriginalStackTrace after Devel.DebuggerBreak rather than
            // being ignored, so construction itself fails.
            try
            {
                this.displayNameLookup = displayNameLookup;
                this.whiteboardPool = whiteboardPool;
                // These subscriptions are not guarded, so whiteboardPool must be non-null. A null
                // value ends up in the catch block below.
                this.whiteboardPool.OnWhiteboardChanged += handleWhiteboardChanged;
                this.whiteboardPool.OnWhiteboardObserversChanged += handleWhiteboardObserversChanged;
                this.hostSystem = hostSystem;

                this.imageProvider = imageProvider;
                this.siteInfoProvider = siteInfoProvider;

                // The host and the image provider are optional, so their events are hooked only
                // when they are supplied. Dispose unhooks the same two handlers.
                if (hostSystem != null)
                {
                    hostSystem.OnConnectedUsersChanged += handleConnectedUsersChanged;
                }

                if (imageProvider != null)
                {
                    imageProvider.OnAvailableWhiteboardImagesChanged += handleImageProviderAvailableWhiteboardImagesChanged;
                }

                this.commandManagerPerWhiteboard = new Dictionary<WhiteboardKey, CommandManager>();

                // Runs last because it reads hostSystem, whiteboardPool, displayNameLookup and
                // siteInfoProvider, all of which must already be assigned.
                updateKnownSites();
            }
            catch (Exception e)
            {
                Devel.DebuggerBreak();
                ExceptionUtils.ThrowWithOriginalStackTrace(e);
            }
        }

        /// <summary>
        /// Observers see the individual Clear and Add changes on this collection, followed by a
        /// PropertyChanged for "KnownSites" once each rebuild finishes.
        /// </summary>
        public WhiteboardOwnerCollection KnownSites
        {
            get
            {
                return knownSites;
            }
        }

        /// <summary>
        /// This value is recorded as the acting user in the stroke, title and item-removal
        /// commands, so without a host those commands carry an empty login.
        /// </summary>
        public string UserLogin
        {
            get
            {
                if (hostSystem != null)
                {
                    return hostSystem.MyLogin;
                }
                return "";
            }
        }

        /// <summary>
        /// Rebuilds the site list from the host's connected users when a host exists, otherwise
        /// from the owners of boards in the pool. Each login is paired with its display name. For
        /// example, a host reporting logins "a" and "b" yields two entries in that order, unless a
        /// site-info provider re-sorts them.
        /// </summary>
        private void updateKnownSites()
        {
            knownSites.Clear();

            if (hostSystem != null)
            {
                foreach (var login in hostSystem.ConnectedUserLogins)
                {
                    knownSites.Add(new WhiteboardOwnerDetails(login, displayNameLookup.GetDisplayNameForUser(login)));
                }
            }
            else
            {
                foreach (var login in whiteboardPool.GetWhiteboardOwnerLogins())
                {
                    knownSites.Add(new WhiteboardOwnerDetails(login, displayNameLookup.GetDisplayNameForUser(login)));
                }
            }

            if (siteInfoProvider != null)
            {
                // SortSites is given the freshly filled collection, and its result is only
                // iterated after knownSites has been cleared. The result must therefore be an
                // independent sequence, not a lazy view over knownSites.
                var sortedKnownSites = siteInfoProvider.SortSites(knownSites);

                knownSites.Clear();
                foreach (var owner in sortedKnownSites)
                {
                    knownSites.Add(owner);
                }
            }

            // Raised even when the rebuild produced the same list, so listeners refresh on every
            // host notification.
            firePropertyChanged("KnownSites");
        }

        /// <summary>
        /// Returns null when no site matches. The match is an exact, case-sensitive string
        /// comparison on Login.
        /// </summary>
        public WhiteboardOwnerDetails FindOwnerDetails(string userLogin)
        {
            return knownSites.FirstOrDefault(wo => wo.Login == userLogin);
        }

        private void handleConnectedUsersChanged(object sender, UsersConnectedChangeArgs e)
        {
            // The rebuild is handed to GuiAction.DoWithoutBlocking instead of running inline in
            // the host's event handler.
            GuiAction.DoWithoutBlocking(updateKnownSites);
        }

        private void handleWhiteboardChanged(object sender, WhiteboardPoolEventArgs e)
        {
            // Re-raised with the controller as sender and the pool's arguments passed through
            // unchanged. The next two handlers follow the same pattern.
            OnWhiteboardChanged?.Invoke(this, e);
        }

        private void handleWhiteboardObserversChanged(object sender, WhiteboardObserversEventArgs e)
        {
            OnWhiteboardObserversChanged?.Invoke(this, e);
        }

        private void raiseWhiteboardAvailableImagesChanged(object sender, EventArgs e)
        {
            OnWhiteboardAvailableImagesChanged?.Invoke(this, e);
        }

        public event EventHandler<WhiteboardPoolEventArgs> OnWhiteboardChanged;

        /// <summary>
        /// Subscribes through WeakEventManager, so a listener added here is not kept alive by the
        /// controller. The string must match the event's declared name exactly, or the manager
        /// cannot find the event.
        /// </summary>
        public void OnWhiteboardChanged_AddListener(EventHandler<WhiteboardPoolEventArgs> value)
        {
            WeakEventManager<WhiteboardController, WhiteboardPoolEventArgs>.AddHandler(this, "OnWhiteboardChanged", value);
        }

        public void OnWhiteboardChanged_RemoveListener(EventHandler<WhiteboardPoolEventArgs> value)
        {
            WeakEventManager<WhiteboardController, WhiteboardPoolEventArgs>.RemoveHandler(this, "OnWhiteboardChanged", value);
        }

        public event EventHandler<WhiteboardObserversEventArgs> OnWhiteboardObserversChanged;

        public void OnWhiteboardObserversChanged_AddListener(EventHandler<WhiteboardObserversEventArgs> value)
        {
            WeakEventManager<WhiteboardController, WhiteboardObserversEventArgs>.AddHandler(this, "OnWhiteboardObserversChanged", value);
        }

        public void OnWhiteboardObserversChanged_RemoveListener(EventHandler<WhiteboardObserversEventArgs> value)
        {
            WeakEventManager<WhiteboardController, WhiteboardObserversEventArgs>.RemoveHandler(this, "OnWhiteboardObserversChanged", value);
        }

        /// <summary>
        /// Declared as the non-generic EventHandler, which is why its weak helpers use
        /// EventHandler&lt;EventArgs&gt; with EventArgs as the argument type.
        /// </summary>
        public event EventHandler OnWhiteboardAvailableImagesChanged;

        public void OnWhiteboardAvailableImagesChanged_AddListener(EventHandler<EventArgs> value)
        {
            WeakEventManager<WhiteboardController, EventArgs>.AddHandler(this, "OnWhiteboardAvailableImagesChanged", value);
        }

        public void OnWhiteboardAvailableImagesChanged_RemoveListener(EventHandler<EventArgs> value)
        {
            WeakEventManager<WhiteboardController, EventArgs>.RemoveHandler(this, "OnWhiteboardAvailableImagesChanged", value);
        }

        public WhiteboardState GetWhiteboard(WhiteboardKey whiteboardKey)
        {
            return whiteboardPool.GetWhiteboard(whiteboardKey);
        }

        public IEnumerable<WhiteboardKey> GetWhiteboardKeysForUser(string selectedLogin)
        {
            return whiteboardPool.GetWhiteboardKeysForUser(selectedLogin);
        }

        /// <summary>
        /// Looks the manager up without creating one, so a board that has never been edited reports
        /// false instead of gaining an empty history.
        /// </summary>
        public bool CanUndo(WhiteboardKey board)
        {
            CommandManager cmdMgr = getCommandManagerForWhiteboard(board, false);
            return (cmdMgr != null && cmdMgr.UndoCount > 0);
        }

        public bool CanRedo(WhiteboardKey board)
        {
            CommandManager cmdMgr = getCommandManagerForWhiteboard(board, false);
            return (cmdMgr != null && cmdMgr.RedoCount > 0);
        }

        /// <summary>
        /// Silently does nothing when the board has no history or nothing left to undo. Redo below
        /// behaves the same way.
        /// </summary>
        public void Undo(WhiteboardKey board)
        {
            CommandManager cmdMgr = getCommandManagerForWhiteboard(board, false);
            if (cmdMgr != null && cmdMgr.UndoCount > 0)
            {
                cmdMgr.Undo();
            }
        }

        public void Redo(WhiteboardKey board)
        {
            CommandManager cmdMgr = getCommandManagerForWhiteboard(board, false);
            if (cmdMgr != null && cmdMgr.RedoCount > 0)
            {
                cmdMgr.Redo();
            }
        }

        /// <summary>
        /// When createIfNotFound is true, a missing manager is created with a history capped at 50
        /// entries, and handleCommandFailed is attached once at creation. When it is false, a board
        /// with no manager gives null, and callers treat that as "nothing to undo or redo".
        /// </summary>
        private CommandManager getCommandManagerForWhiteboard(WhiteboardKey board, bool createIfNotFound)
        {
            if (!commandManagerPerWhiteboard.ContainsKey(board) && createIfNotFound)
            {
                var newMgr = new CommandManager(EXECUTOR_ID)
                {
                    UndoRestricted = false,
                    MaxUndoLimitHistory = 50
                };
                newMgr.OnCommandFailed += handleCommandFailed;
                commandManagerPerWhiteboard.Add(board, newMgr);
            }
            if (!commandManagerPerWhiteboard.ContainsKey(board))
            {
                return null;
            }

            return commandManagerPerWhiteboard[board];
        }

        private static void handleCommandFailed(IAvCommand command, Exception e)
        {
            // Reports a failed command in a modal message box that shows the command's
            // FailureMessage followed by the full exception text.
            MessageBox.Show("Command failed: " + command.FailureMessage + "\r\n\r\n" + e.ToString());
        }


        /// <summary>
        /// The single new state is wrapped in a WhiteboardItemChangeCommand and executed through
        /// the board's history, so the change can be undone.
        /// </summary>
        public void RequestItemChange(WhiteboardKey board, Guid textItemId, IWhiteboardItem newState)
        {
            var cmdMgr = getCommandManagerForWhiteboard(board, true);
            cmdMgr.ExecuteCommand(EXECUTOR_ID, new WhiteboardItemChangeCommand(this, board, newState));
        }

        public void RequestItemChange(WhiteboardKey board, IEnumerable<IWhiteboardItem> newStates)
        {
            var cmdMgr = getCommandManagerForWhiteboard(board, true);
            cmdMgr.ExecuteCommand(EXECUTOR_ID, new WhiteboardItemChangeCommand(this, board, newStates));
        }

        /// <summary>
        /// Stroke additions and removals are tagged with the current UserLogin and go through the
        /// board's undo history like other edits.
        /// </summary>
        public void RequestAddStrokes(WhiteboardKey board, StrokeCollection strokes)
        {
            var cmdMgr = getCommandManagerForWhiteboard(board, true);
            cmdMgr.ExecuteCommand(EXECUTOR_ID, new WhiteboardAddStrokesCommand(this, board, UserLogin, strokes));
        }

        public void RequestRemoveStrokes(WhiteboardKey board, StrokeCollection strokes)
        {
            var cmdMgr = getCommandManagerForWhiteboard(board, true);
            cmdMgr.ExecuteCommand(EXECUTOR_ID, new WhiteboardRemoveStrokesCommand(this, board, UserLogin, strokes));
        }

        public void RequestChangeTitleCaption(WhiteboardKey board, string titleCaption)
        {
            var cmdMgr = getCommandManagerForWhiteboard(board, true);
            cmdMgr.ExecuteCommand(EXECUTOR_ID, new WhiteboardChangeTitleCaptionCommand(this, board, UserLogin, titleCaption));
        }

        /// <summary>
        /// The board's manager is created even when nothing is deleted. A null or empty id list
        /// runs no command and adds nothing to the history.
        /// </summary>
        public void RequestRemoveItems(WhiteboardKey board, IEnumerable<Guid> itemsToDelete)
        {
            var cmdMgr = getCommandManagerForWhiteboard(board, true);

            if (itemsToDelete != null && itemsToDelete.Any())
            {
                var rmCmd = new WhiteboardRemoveItemsCommand(this, board, UserLogin, itemsToDelete);
                cmdMgr.ExecuteCommand(EXECUTOR_ID, rmCmd);
            }
        }

        /// <summary>
        /// The image methods call imageProvider without the null check used in the constructor, so
        /// they require an image provider to have been supplied.
        /// </summary>
        public IEnumerable<string> GetAvailableImageIds()
        {
            return imageProvider.GetAvailableWhiteboardImageIds();
        }

        public IEnumerable<WhiteboardImageDisplayDetails> GetAvailableImageDisplayDetails()
        {
            return imageProvider.GetAvailableWhiteboardImageDisplayDetails();
        }

        public Uri GetFullUriForImageId(string imageId)
        {
            return imageProvider.GetWhiteboardImageUri(imageId);
        }

        /// <summary>
        /// Takes the last path segment of an absolute URI. For example, a path of /images/abc.png
        /// has the segments "/", "images/" and "abc.png", which gives "abc.png". A relative Uri
        /// makes Segments throw.
        /// </summary>
        public string GetImageIdFromFullUri(Uri fullUri)
        {
            var comps = fullUri.Segments;
            return comps[comps.Length - 1];
        }

        public WhiteboardImageDisplayDetails GetWhiteboardImageDisplayDetails(string imageId)
        {
            return imageProvider.GetWhiteboardImageDisplayDetails(imageId);
        }

        /// <summary>
        /// New boards go after the owner's existing top-level boards. For example, an owner with
        /// two top-level boards and three child pages gets order 3. With no boards, or a null list
        /// from the pool, the order is 1. The new board is added directly and is not undoable.
        /// </summary>
        public WhiteboardKey RequestAddWhiteboard(string ownerLogin)
        {
            var boardsForUser = whiteboardPool.GetWhiteboardKeysForUser(ownerLogin);
            int order = (boardsForUser != null) ? boardsForUser.Count(b => b.IsTopLevelBoard) + 1 : 1;

            Guid newGuid = Guid.NewGuid();
            var newWhiteboardState = new WhiteboardState(newGuid, ownerLogin, order);
            whiteboardPool.AddBoard(newWhiteboardState);

            return new WhiteboardKey(ownerLogin, newGuid);
        }

        /// <summary>
        /// Copies the source board into a new top-level, untrashed page 0 owned by ownerLogin,
        /// ordered after that owner's current top-level boards. Returns WhiteboardKey.None when the
        /// source board is missing.
        /// </summary>
        public WhiteboardKey RequestDuplicateWhiteboard(string ownerLogin, WhiteboardKey existingBoard)
        {
            WhiteboardState existingWhiteboard = whiteboardPool.GetWhiteboard(existingBoard);
            if (existingWhiteboard != null)
            {
                var boardsForUser = whiteboardPool.GetWhiteboardKeysForUser(ownerLogin) ?? new WhiteboardKey[] { };

                WhiteboardState newWhiteboardState = new WhiteboardState(System.Guid.NewGuid(), existingWhiteboard)
                {
                    ParentBoardId = System.Guid.Empty,
                    PageNumber = 0,
                    OwnerLogin = ownerLogin,
                    BoardOrder = boardsForUser.Count(b => b.IsTopLevelBoard) + 1,
                    IsTrashed = false,
                };

                whiteboardPool.AddBoard(newWhiteboardState);
                return newWhiteboardState.WhiteboardKey;
            }

            return WhiteboardKey.None;
        }

        /// <summary>
        /// Returns "" for WhiteboardKey.None and for keys the pool does not know.
        /// </summary>
        public string GetWhiteboardNumberDescription(WhiteboardKey board)
        {
            if (board == WhiteboardKey.None)
            {
                return "";
            }
            WhiteboardState state = whiteboardPool.GetWhiteboard(board);
            if (state != null)
            {
                return getWhiteboardNumberDescription(state);
            }
            return "";
        }

        public string GetWhiteboardNumberDescription(WhiteboardState whiteboardState)
        {
            return getWhiteboardNumberDescription(whiteboardState);
        }

        /// <summary>
        /// Child pages are shown as "order.page", with the page counted from 1, while top-level
        /// boards show only their order. For example, BoardOrder 3 with key PageNumber 1 on a child
        /// gives "3.2", and a top-level board with BoardOrder 3 gives "3". The page comes from the
        /// key, not from the state's PageNumber.
        /// </summary>
        private string getWhiteboardNumberDescription(WhiteboardState whiteboardState)
        {
            var whiteboardPageNumber = whiteboardState.WhiteboardKey.PageNumber + 1;
            if (whiteboardState.ParentBoardId != Guid.Empty)
            {
                return string.Format("{0}.{1}", whiteboardState.BoardOrder, whiteboardPageNumber);
            }
            else
            {
                return string.Format("{0}", whiteboardState.BoardOrder);
            }
        }

        /// <summary>
        /// The checks run in a fixed order: a trashed board reads "Trashed", then a non-empty title
        /// caption wins, and otherwise the text is "&lt;owner&gt; #&lt;number&gt;". The owner is
        /// "Whiteboard" when the viewer owns the board. For example, another site's untitled
        /// top-level board with order 2 reads "&lt;that site's display name&gt; #2". A null board
        /// gives just the owner's display name.
        /// </summary>
        public string GetWhiteboardDescription(string relativeToUserLogin, string boardOwnerLogin, WhiteboardState whiteboard)
        {
            if (whiteboard != null)
            {
                if (whiteboard.IsTrashed)
                {
                    return "Trashed";
                }

                string ownerName;
                if (displayNameLookup != null)
                {
                    ownerName = relativeToUserLogin == boardOwnerLogin
                                         ? "Whiteboard"
                                         : displayNameLookup.GetDisplayNameForUser(boardOwnerLogin);
                }
                else
                {
                    ownerName = "No Sites Known";
                }

                if (!string.IsNullOrEmpty(whiteboard.TitleCaption))
                {
                    return whiteboard.TitleCaption;
                }

                return string.Format("{0} #{1}", ownerName, getWhiteboardNumberDescription(whiteboard));
            }
            else
            {
                if (displayNameLookup == null)
                {
                    return "No Sites Known";
                }
                return displayNameLookup.GetDisplayNameForUser(boardOwnerLogin);
            }
        }

        /// <summary>
        /// Uses the key's owner, not the stored state's owner. Returns "Whiteboard" for the
        /// viewer's own board, "&lt;name&gt;'s Whiteboard" for anyone else's, and "" when the key
        /// is None or unknown.
        /// </summary>
        public string GetWhiteboardOwnerDescriptionRelativeTo(WhiteboardKey board, string relativeToLogin)
        {
            if (board == WhiteboardKey.None)
            {
                return "";
            }

            WhiteboardState state = whiteboardPool.GetWhiteboard(board);
            if (state != null)
            {
                if (board.OwnerLogin == relativeToLogin)
                {
                    return "Whiteboard";
                }

                string ownerName = GetDisplayNameForUser(board.OwnerLogin);
                return ownerName + "'s Whiteboard";
            }
            return "";
        }

        public string GetDisplayNameForUser(string login)
        {
            if (displayNameLookup == null)
            {
                return "No Sites Known";
            }
            return displayNameLookup.GetDisplayNameForUser(login);
        }

        public void RequestShowWhiteboardAtSites(WhiteboardKey selectedBoard, IEnumerable<string> siteLogins)
        {
            requestShowWhiteboardAtSites(selectedBoard, siteLogins);
        }

        /// <summary>
        /// Targets every login currently in knownSites, which includes the local site whenever it
        /// appears in that list.
        /// </summary>
        public void RequestShowWhiteboardAtAllSites(WhiteboardKey selectedBoard)
        {
            var logins = getKnownSiteLogins();

            requestShowWhiteboardAtSites(selectedBoard, logins);
        }

        private string[] getKnownSiteLogins()
        {
            return knownSites.Select(s => s.Login).ToArray();
        }

        /// <summary>
        /// siteLogins must be non-null. It is turned into an array once, and all sites are passed
        /// to the pool in a single ShowWhiteboardToSites call.
        /// </summary>
        private void requestShowWhiteboardAtSites(WhiteboardKey selectedBoard, IEnumerable<string> siteLogins)
        {
            var sites = siteLogins.ToArray();
            {
                whiteboardPool.ShowWhiteboardToSites(sites, selectedBoard);
            }
        }

        /// <summary>
        /// Asks the pool to hide only when it reports some board being shown to that site.
        /// </summary>
        public void RequestHideWhiteboardAtSite(string siteLogin)
        {
            if (whiteboardPool.GetWhiteboardKeyBeingShownTo(siteLogin) != WhiteboardKey.None)
            {
                whiteboardPool.HideWhiteboardForUser(siteLogin);
            }
        }

        /// <summary>
        /// Only sites in knownSites are considered. The helper returns null rather than an empty
        /// array, hence the null check.
        /// </summary>
        public void RequestHideWhiteboardEverywhere()
        {
            var logins = getSitesViewingWhiteboards();
            if (logins != null && logins.Any())
            {
                foreach (var login in logins)
                {
                    whiteboardPool.HideWhiteboardForUser(login);
                }
            }
        }

        public void RequestHideWhiteboardEverywhereExcept(string mySiteLogin)
        {
            // The null result is replaced with an empty array before Except, which also removes
            // duplicate logins along with mySiteLogin.
            var logins = (getSitesViewingWhiteboards() ?? new string[0]).Except(new[] { mySiteLogin }).ToArray();

            if (logins.Any())
            {
                foreach (var login in logins)
                {
                    whiteboardPool.HideWhiteboardForUser(login);
                }
            }
        }

        public void RequestHideWhiteboardEverywhereItIsVisibleExceptOwnerSite(WhiteboardKey boardToHide)
        {
            // The board stays visible at its owner's site, and every other site currently showing
            // it is told to hide.
            var logins = (getSitesViewingWhiteboard(boardToHide) ?? new string[0]).Except(new[] { boardToHide.OwnerLogin }).ToArray();

            if (logins.Any())
            {
                foreach (var login in logins)
                {
                    whiteboardPool.HideWhiteboardForUser(login);
                }
            }
        }

        public void RequestHideWhiteboardEverywhereItIsVisible(WhiteboardKey boardToHide)
        {
            var logins = getSitesViewingWhiteboard(boardToHide);
            if (logins != null && logins.Any())
            {
                foreach (var login in logins)
                {
                    whiteboardPool.HideWhiteboardForUser(login);
                }
            }
        }

        /// <summary>
        /// Checks each known site with the pool and keeps those shown a board whose key is not
        /// None. Returns null, not an empty array, when there are none, so every caller must handle
        /// null.
        /// </summary>
        private string[] getSitesViewingWhiteboards()
        {
            var sites = getKnownSiteLogins();

            var logins = new List<string>();

            foreach (var site in sites)
            {
                var viewedWhiteboard = whiteboardPool.GetWhiteboardBeingShownTo(site);
                if ((viewedWhiteboard != null) && (viewedWhiteboard.WhiteboardKey != WhiteboardKey.None))
                {
                    logins.Add(site);
                }
            }

            if (!logins.Any())
            {
                return null;
            }

            return logins.ToArray();
        }

        /// <summary>
        /// Same scan as above, but keeps only the sites whose shown board has a key equal to board.
        /// It also returns null when no site matches.
        /// </summary>
        private string[] getSitesViewingWhiteboard(WhiteboardKey board)
        {
            var sites = getKnownSiteLogins();

            var logins = new List<string>();

            foreach (var site in sites)
            {
                var viewedWhiteboard = whiteboardPool.GetWhiteboardBeingShownTo(site);
                if ((viewedWhiteboard != null) && (viewedWhiteboard.WhiteboardKey == board))
                {
                    logins.Add(site);
                }
            }

            if (!logins.Any())
            {
                return null;
            }

            return logins.ToArray();
        }


        /// <summary>
        /// Writes the state straight to the pool, bypassing any command history, so the change
        /// cannot be undone through Undo.
        /// </summary>
        public void SubmitWhiteboardModification(WhiteboardState whiteboard)
        {
            whiteboardPool.UpdateWhiteboard(whiteboard);
        }

        /// <summary>
        /// Each found item is cloned and the clone is recoloured, so stored state is unchanged
        /// until the command executes. Unknown ids, and items that are neither text nor ink, are
        /// skipped. The board must exist, because whiteboardState is used without a null check.
        /// </summary>
        public void RequestItemsColorChange(WhiteboardKey board, List<Guid> itemIds, Color newColor)
        {
            var cmdMgr = getCommandManagerForWhiteboard(board, true);
            WhiteboardState whiteboardState = GetWhiteboard(board);
            var newItems = new List<IWhiteboardItem>();
            foreach (Guid itemId in itemIds)
            {
                var item = whiteboardState.GetItem(itemId);
                if (item != null)
                {
                    var newItem = item.Clone();

                    // A text item is included only when its colour actually differs from newColor,
                    // so selecting items that already have that colour adds nothing to the
                    // history.
                    if (item is WhiteboardTextItem)
                    {
                        var textItem = (WhiteboardTextItem)newItem;
                        if (textItem.Color != newColor)
                        {
                            textItem.Color = newColor;
                            newItems.Add(textItem);
                        }
                    }
                    else if (item is WhiteboardInkItem)
                    {
                        var inkItem = (WhiteboardInkItem)newItem;
                        foreach (var stroke in inkItem.Strokes)
                        {
                            if (stroke.DrawingAttributes.Color != newColor)
                            {
                                stroke.DrawingAttributes.Color = newColor;
                                newItems.Add(inkItem);
                            }
                        }
                    }
                }
            }
            // A command runs only when at least one item changed, so an all-unchanged selection
            // leaves the undo history as it was.
            if (newItems.Any())
            {
                cmdMgr.ExecuteCommand(EXECUTOR_ID, new WhiteboardItemChangeCommand(this, board, newItems));
            }
        }

        /// <summary>
        /// Only text items are resized. Ink items and unknown ids are skipped, and a command runs
        /// only when some font size actually moved.
        /// </summary>
        public void RequestItemsSizeChange(WhiteboardKey board, List<Guid> itemIds, bool shrinkNotGrow)
        {
            var cmdMgr = getCommandManagerForWhiteboard(board, true);
            WhiteboardState whiteboardState = GetWhiteboard(board);
            var newItems = new List<IWhiteboardItem>();
            foreach (Guid itemId in itemIds)
            {
                var item = whiteboardState.GetItem(itemId);
                if (item != null)
                {
                    var newItem = item.Clone();

                    if (newItem is WhiteboardTextItem)
                    {
                        var textItem = (WhiteboardTextItem)newItem;
                        double newFontSize;
                        if (canTextItemChangeSize(textItem, shrinkNotGrow, out newFontSize))
                        {
                            textItem.FontSize = newFontSize;
                            newItems.Add(textItem);
                        }
                    }
                }
            }
            if (newItems.Any())
            {
                cmdMgr.ExecuteCommand(EXECUTOR_ID, new WhiteboardItemChangeCommand(this, board, newItems));
            }
        }

        /// <summary>
        /// Moves one step along WhiteboardConstants.SupportedFontSizes. Using indices, an item at
        /// index 1 shrinks to index 0 or grows to index 2. At either end it returns false and
        /// reports the unchanged size. A size not found exactly in the table, compared as a double,
        /// is reset to DefaultFontSize and reported as a change. newSize is assigned on every path.
        /// </summary>
        private bool canTextItemChangeSize(WhiteboardTextItem textItem, bool shrinkNotGrow, out double newSize)
        {
            var currentSize = textItem.FontSize;
            var index = Array.IndexOf(WhiteboardConstants.SupportedFontSizes, currentSize);
            if (index == -1)
            {
                newSize = WhiteboardConstants.DefaultFontSize;
                return true;
            }

            if (shrinkNotGrow)
            {
                if (index > 0)
                {
                    newSize = WhiteboardConstants.SupportedFontSizes[index - 1];
                    return true;
                }
                newSize = WhiteboardConstants.SupportedFontSizes[index];
                return false;
            }

            if (index < WhiteboardConstants.SupportedFontSizes.Length - 1)
            {
                newSize = WhiteboardConstants.SupportedFontSizes[index + 1];
                return true;
            }

            newSize = WhiteboardConstants.SupportedFontSizes[index];
            return false;
        }

        /// <summary>
        /// Unhooks the host and image-provider handlers attached in the constructor, with the same
        /// null checks used there.
        /// </summary>
        public void Dispose()
        {
            if (hostSystem != null)
            {
                hostSystem.OnConnectedUsersChanged -= handleConnectedUsersChanged;
            }

            if (imageProvider != null)
            {
                imageProvider.OnAvailableWhiteboardImagesChanged -= handleImageProviderAvailableWhiteboardImagesChanged;
            }
        }

        private void handleImageProviderAvailableWhiteboardImagesChanged(object sender, EventArgs e)
        {
            // Listeners receive null as the EventArgs, not EventArgs.Empty, so they must not
            // dereference it.
            raiseWhiteboardAvailableImagesChanged(this, null);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void PropertyChanged_AddListener(EventHandler<PropertyChangedEventArgs> value)
        {
            WeakEventManager<WhiteboardController, PropertyChangedEventArgs>.AddHandler(this, "PropertyChanged", value);
        }

        public void PropertyChanged_RemoveListener(EventHandler<PropertyChangedEventArgs> value)
        {
            WeakEventManager<WhiteboardController, PropertyChangedEventArgs>.RemoveHandler(this, "PropertyChanged", value);
        }

        /// <summary>
        /// In this class the only property announced is "KnownSites", raised from updateKnownSites.
        /// </summary>
        private void firePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Uses the pool's observer list for the board. A null list means no site is viewing it.
        /// </summary>
        public bool IsWhiteboardBeingShownAtSite(WhiteboardKey board, string siteLogin)
        {
            var sitesViewing = whiteboardPool.GetWhiteboardObserverLogins(board);

            return sitesViewing != null && sitesViewing.Contains(siteLogin);
        }

        public bool IsWhiteboardBeingShownEverywhere(WhiteboardKey board)
        {
            var sitesViewing = whiteboardPool.GetWhiteboardObserverLogins(board);

            // Returns true when the number of observer logins equals the number of known sites.
            // The logins themselves are not compared.
            return sitesViewing != null && sitesViewing.Count == knownSites.Count;
        }

        public bool IsWhiteboardBeingShownAnywhereOtherThanSite(WhiteboardKey board, string siteLogin)
        {
            var sitesViewing = whiteboardPool.GetWhiteboardObserverLogins(board);
            if (sitesViewing == null)
            {
                return false;
            }
            // Copying into a HashSet leaves the pool's collection untouched and collapses
            // duplicate logins. For example, observers "a", "b" and "a", with siteLogin "a", leave
            // { "b" } and give true.
            var sitesViewingElsewhere = new HashSet<string>(sitesViewing);
            sitesViewingElsewhere.Remove(siteLogin);

            return sitesViewingElsewhere.Any();
        }

        public WhiteboardKey GetWhiteboardBeingShownAtSite(string siteLogin)
        {
            return whiteboardPool.GetWhiteboardKeyBeingShownTo(siteLogin);
        }

        /// <summary>
        /// Returns the colour shared by every found item, or null when colours differ. For example,
        /// two text items in the same colour give that colour, while two different colours give
        /// null at the second item. An ink item contributes the colour of its last stroke. An item
        /// that yields no colour leaves the first colour unset, so the next item's colour becomes
        /// the reference.
        /// </summary>
        public Color? GetSelectedItemColor(WhiteboardKey board, List<Guid> itemIds)
        {
            WhiteboardState whiteboardState = GetWhiteboard(board);

            Color? firstItemColor = null;
            if (itemIds.Any())
            {
                foreach (Guid itemId in itemIds)
                {
                    var item = whiteboardState.GetItem(itemId);
                    if (item != null)
                    {
                        Color? itemColor = null;
                        if (item is WhiteboardTextItem)
                        {
                            var textItem = (WhiteboardTextItem)item;
                            itemColor = textItem.Color;
                        }
                        else if (item is WhiteboardInkItem)
                        {
                            var inkItem = (WhiteboardInkItem)item;
                            foreach (var stroke in inkItem.Strokes)
                            {
                                itemColor = stroke.DrawingAttributes.Color;
                            }
                        }
                        if (!firstItemColor.HasValue)
                        {
                            firstItemColor = itemColor;
                        }
                        else
                        {
                            if (firstItemColor != itemColor)
                            {
                                firstItemColor = null;
                                break;
                            }
                        }
                    }
                }
            }
            return firstItemColor;
        }

        public IWhiteboardItem GetWhiteboardItem(WhiteboardKey currentBoard, Guid itemId)
        {
            return whiteboardPool.GetWhiteboardItem(currentBoard, itemId);
        }

        public bool DoesWhiteboardExist(WhiteboardKey whiteboardKey)
        {
            return whiteboardPool.DoesWhiteboardExist(whiteboardKey);
        }

        /// <summary>
        /// Boards with different owners give DifferentOwner. Moving to a higher BoardOrder, or to a
        /// later page within the same order, gives SlideLeft. Everything else gives SlideRight,
        /// including a missing board or the same position. For example, going from order 2 page 1
        /// to order 2 page 3 slides left.
        /// </summary>
        public WhiteboardSwitchTransition GetWhiteboardSwitchTransition(WhiteboardKey fromBoard, WhiteboardKey toBoard)
        {
            var fromBoardState = whiteboardPool.GetWhiteboard(fromBoard);
            var toBoardState = whiteboardPool.GetWhiteboard(toBoard);

            if (fromBoardState != null && toBoardState != null)
            {
                if (!object.Equals(fromBoardState.OwnerLogin, toBoardState.OwnerLogin))
                {
                    return WhiteboardSwitchTransition.DifferentOwner;
                }

                if (fromBoardState.BoardOrder < toBoardState.BoardOrder
                    || (fromBoardState.BoardOrder == toBoardState.BoardOrder && fromBoardState.PageNumber < toBoardState.PageNumber))
                {
                    return WhiteboardSwitchTransition.SlideLeft;
                }
            }
            return WhiteboardSwitchTransition.SlideRight;
        }

        public IEnumerable<WhiteboardState> GetWhiteboardsForUser(string ownerLogin)
        {
            return whiteboardPool.GetWhiteboardsForUser(ownerLogin);
        }

        /// <summary>
        /// A child page shows its parent board's title, so every page under one top-level board
        /// shares a single title.
        /// </summary>
        public string GetWhiteboardTitle(WhiteboardKey whiteboardKey)
        {
            if (whiteboardKey.ParentBoardId != Guid.Empty)
            {
                // its a child, see if the parent has a title
                var parentKey = whiteboardKey.ParentKey;
                return getWhiteboardTitle(parentKey);
            }
            return getWhiteboardTitle(whiteboardKey);
        }

        /// <summary>
        /// Returns "" both for a board the pool does not know and for a board without a title
        /// caption.
        /// </summary>
        private string getWhiteboardTitle(WhiteboardKey boardKey)
        {
            var whiteboardState = whiteboardPool.GetWhiteboard(boardKey);
            if (whiteboardState != null)
            {
                if (!string.IsNullOrEmpty(whiteboardState.TitleCaption))
                {
                    return whiteboardState.TitleCaption;
                }
                else
                {
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// A board that is not in the pool counts as trashed.
        /// </summary>
        public bool IsWhiteboardTrashed(WhiteboardKey boardKey)
        {
            var whiteboardState = whiteboardPool.GetWhiteboard(boardKey);
            return whiteboardState == null || whiteboardState.IsTrashed;
        }

        public bool CanContinueBoard(string userLogin, bool canControlOtherUserBoards, WhiteboardKey boardToCopy)
        {
            var existingWhiteboard = whiteboardPool.GetWhiteboard(boardToCopy);
            return canAddAnotherBoardLikeThis(userLogin, canControlOtherUserBoards, existingWhiteboard);
        }

        /// <summary>
        /// Continuing requires an existing, untrashed board that the user either owns or may
        /// control through canControlOtherUserBoards.
        /// </summary>
        private bool canAddAnotherBoardLikeThis(string userLogin, bool canControlOtherUserBoards, WhiteboardState boardState)
        {
            return ((boardState != null)
                    && !boardState.IsTrashed
                    && (canControlOtherUserBoards || (boardState.OwnerLogin == userLogin)));
        }

        /// <summary>
        /// Adds the next page under the board's top-level parent. The starting content is the
        /// source inject's whiteboard when one is found, otherwise a cleared copy of the existing
        /// board. The new page takes the last sibling's page number plus one, along with its
        /// BoardOrder and SourceInjectId. For example, a parent at page 0 with children at pages 1
        /// and 2 gets page 3, assuming the pool lists pages in order. Returns WhiteboardKey.None
        /// when the permission check fails.
        /// </summary>
        public WhiteboardKey RequestContinueBoard(string userLogin, bool canControlOtherUserBoards, IKnownInjectLookup knownInjectsLookup, WhiteboardKey boardToContinue)
        {
            var existingWhiteboard = whiteboardPool.GetWhiteboard(boardToContinue);
            if (canAddAnotherBoardLikeThis(userLogin, canControlOtherUserBoards, existingWhiteboard))
            {
                var sourceInjectId = existingWhiteboard.SourceInjectId;

                // knownInjectsLookup must be non-null. A lookup tolerates duplicate ids, and the
                // first inject with a matching UniqueItemId is used.
                var injectLookup = knownInjectsLookup.KnownInjects.ToLookup(i => i.UniqueItemId);
                var sourceInject = injectLookup.Contains(sourceInjectId) ? injectLookup[sourceInjectId].FirstOrDefault() : null;
                var injectData = sourceInject != null ? sourceInject.EventContents as WhiteboardInjectData : null;

                var initialState = injectData != null ? injectData.Whiteboard : null;
                if (initialState == null)
                {
                    initialState = new WhiteboardState(existingWhiteboard);
                    initialState.Clear();
                }

                // Find the board to base this off..
                // We will/can only copy from top level boards, so we want to find all child boards, and also
                // add new child boards. Then you can just do a back/next (within the parent board) to view all
                // the child boards
                var parentBoardId = (existingWhiteboard.ParentBoardId != Guid.Empty) ? existingWhiteboard.ParentBoardId : existingWhiteboard.Guid;
                // The sibling search runs over the existing board's owner, while the new key uses
                // boardToContinue.OwnerLogin.
                var all = GetWhiteboardsForUser(existingWhiteboard.OwnerLogin).ToList();

                var toCheck = all.Where(wb => wb.Guid == parentBoardId || wb.ParentBoardId == parentBoardId).ToList();

                // there can never really be less than one as the existing whiteboard is part of this list
                var board = toCheck.LastOrDefault();

                // The result depends on the order in which the pool returns the owner's boards,
                // because the last matching board is taken as the latest page.
                var pageNumber = board != null ? board.PageNumber + 1 : 0;

                var newBoardKey = new WhiteboardKey(boardToContinue.OwnerLogin, Guid.NewGuid(), parentBoardId, pageNumber);

                var newWhiteboard = initialState.CloneWithNewKey(newBoardKey);
                newWhiteboard.BoardOrder = (board != null) ? board.BoardOrder : all.Count + 1;
                newWhiteboard.SourceInjectId = (board != null) ? board.SourceInjectId : Guid.Empty;

                // The new board is stored with UpdateWhiteboard rather than AddBoard, and like the
                // other board-level operations it is not undoable.
                whiteboardPool.UpdateWhiteboard(newWhiteboard);
                return newBoardKey;
            }

            return WhiteboardKey.None;
        }

        public bool CanUpdateBoardTrashedState(string userLogin, bool canControlOtherUserBoards, WhiteboardKey boardToTrash, bool newTrashedState)
        {
            var existingWhiteboard = whiteboardPool.GetWhiteboard(boardToTrash);
            return canUpdateBoardTrashedState(userLogin, canControlOtherUserBoards, existingWhiteboard, newTrashedState);
        }

        /// <summary>
        /// Returns false for a missing board, and for a board the user neither owns nor may
        /// control. Trashing is allowed only for a board that is untrashed, empty, and not page 0
        /// of an inject-created board. Restoring is allowed only for a board that is currently
        /// trashed.
        /// </summary>
        private bool canUpdateBoardTrashedState(string currentUserLogin, bool canControlOtherUserBoards, WhiteboardState boardState, bool newTrashedState)
        {
            if (boardState == null)
            {
                return false;
            }
            if (boardState.OwnerLogin != currentUserLogin && !canControlOtherUserBoards)
            {
                return false;
            }
            if (newTrashedState)
            {
                // We don't allow trashing an empty inject based board as the inject dosenn't have to have
                // any whiteboarditems and we dont want to have to remove the empty inject board state until
                // the user enters something onto the board..
                bool isCreatedFromInjw = boardState.IsCreatedFromInject && boardState.PageNumber == 0;
                return (!boardState.IsTrashed && boardState.IsEmpty && !isCreatedFromInjw);
            }
            else
            {
                return boardState.IsTrashed;
            }
        }

        public void RequestUpdateBoardTrashedState(
            string userLogin, bool canControlOtherUserBoards, WhiteboardKey boardKey, bool newTrashedState)
        {
            var existingWhiteboard = whiteboardPool.GetWhiteboard(boardKey);

            if (canUpdateBoardTrashedState(userLogin, canControlOtherUserBoards, existingWhiteboard, newTrashedState))
            {
                // The state instance returned by the pool is changed in place and then submitted
                // back through UpdateWhiteboard.
                existingWhiteboard.IsTrashed = newTrashedState;
                whiteboardPool.UpdateWhiteboard(existingWhiteboard);
            }
        }

        public bool CanDuplicateBoard(string userLogin, bool canControlOtherUserBoards, WhiteboardKey boardToCopy)
        {
            var existingWhiteboard = whiteboardPool.GetWhiteboard(boardToCopy);
            return canDuplicateBoard(userLogin, canControlOtherUserBoards, existingWhiteboard);
        }

        /// <summary>
        /// A board can be duplicated when it is untrashed and either has content or has a non-null
        /// title. An empty-string title passes the title check.
        /// </summary>
        private bool canDuplicateBoard(string userLogin, bool canControlOtherUserBoards, WhiteboardState boardState)
        {
            return ((boardState != null)
                    // We dont allow dupes of trashed boards
                    && !boardState.IsTrashed
                    // can't duplicate an empty board unless there is a title on it...
                    && (!boardState.IsEmpty || (boardState.TitleCaption != null)));
        }

        /// <summary>
        /// Without a host there is no badge, so Transparent is returned. Otherwise the colour comes
        /// from the host for the board's owner login.
        /// </summary>
        public Color GetWhiteboardBadgeColor(WhiteboardKey currentBoard)
        {
            if (hostSystem == null)
            {
                return Colors.Transparent;
            }

            return hostSystem.GetBadgeColorForLogin(currentBoard.OwnerLogin);
        }

        /// <summary>
        /// Returns "" without a host. Otherwise the acronym comes from the host, looked up by the
        /// owner login in the key.
        /// </summary>
        public string GetWhiteboardBadgeAcronym(WhiteboardKey currentBoard)
        {
            if (hostSystem == null)
            {
                return "";
            }

            return hostSystem.GetBadgeAcronymForLogin(currentBoard.OwnerLogin);
        }
    }
}
