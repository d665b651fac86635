/*
 * Keeps an undo list and a redo stack of undoable commands. ExecuteCommand runs a command and,
 * only if it did not throw, records it through AddAlreadyExecutedCommand. Recording appends the
 * command to the undo list, empties the redo stack and drops the oldest entries beyond
 * MaxUndoLimitHistory. Undo and Redo first let the OnUndoLevelsChanging handlers cancel, then run
 * the command, and move it between the two histories only after it succeeds; a failure goes to
 * OnCommandFailed and leaves both histories as they were. A saved apply point remembers the last
 * undo entry, so IsAtChangesApplyPoint can tell when the history is back at it.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// An in-memory history of commands with undo and redo. Undo and redo run the commands under
    /// the executor id given at construction.
    /// </summary>
    public class CommandManager : ICommandManager
    {
        /// <summary>
        /// Used only by Undo and Redo; ExecuteCommand and AddAlreadyExecutedCommand take their own
        /// executor id.
        /// </summary>
        private readonly string executorId;
        /// <summary>
        /// Oldest command first, so trimming removes from the front and Undo takes from the back.
        /// </summary>
        private readonly LinkedList<IUndoableAvCommand> undoHistory = new LinkedList<IUndoableAvCommand>();
        /// <summary>
        /// Holds only commands undone since the last new command was recorded.
        /// </summary>
        private readonly Stack<IUndoableAvCommand> redoHistory = new Stack<IUndoableAvCommand>();
        private bool undoRestricted;
        /// <summary>
        /// Starts unlimited; trimHistory treats a negative limit as zero.
        /// </summary>
        private int maxUndoLimitHistory = int.MaxValue;
        /// <summary>
        /// Kept apart from changesApplyPoint because a point saved on an empty history is null.
        /// </summary>
        private bool hasChangesApplyPoint;
        private IUndoableAvCommand changesApplyPoint;

        public CommandManager(string executorId)
        {
            this.executorId = executorId;
        }

        public event UndoLevelChangingEventHandler OnUndoLevelsChanging;
        public event UndoLevelChangedEventHandler OnUndoLevelsChanged;
        public event Action<IAvCommand, Exception> OnCommandFailed;
        public event Action<bool> OnUndoRestrictedChanged;

        public int RedoCount
        {
            get { return redoHistory.Count; }
        }

        public int UndoCount
        {
            get { return undoHistory.Count; }
        }

        /// <summary>
        /// While restricted, Undo and Redo do nothing; commands are still executed and recorded.
        /// </summary>
        public bool UndoRestricted
        {
            get { return undoRestricted; }
            set
            {
                if (undoRestricted != value)
                {
                    undoRestricted = value;
                    OnUndoRestrictedChanged?.Invoke(value);
                }
            }
        }

        public int MaxUndoLimitHistory
        {
            get { return maxUndoLimitHistory; }
            set
            {
                // Lowering the limit trims at once, e.g. 10 entries and a new limit of 4 drop the
                // 6 oldest; the changed event is raised only if something was dropped.
                maxUndoLimitHistory = value;
                if (trimHistory())
                {
                    raiseUndoLevelsChanged();
                }
            }
        }

        public void ExecuteCommand(string executorId, IAvCommand command)
        {
            try
            {
                // Runs under the caller's executor id, not the constructor's.
                command.Execute(executorId);
            }
            catch (Exception e)
            {
                // A failed command is not recorded, and the redo history is kept.
                OnCommandFailed?.Invoke(command, e);
                return;
            }
            AddAlreadyExecutedCommand(executorId, command);
        }

        public void AddAlreadyExecutedCommand(string executorId, IAvCommand command)
        {
            // A command that is not undoable leaves both histories untouched and raises no event.
            var undoable = command as IUndoableAvCommand;
            if (undoable == null)
            {
                return;
            }
            undoHistory.AddLast(undoable);
            // A new command makes the undone ones unreachable, so they are dropped.
            redoHistory.Clear();
            trimHistory();
            raiseUndoLevelsChanged();
        }

        public void Undo()
        {
            if (undoRestricted || undoHistory.Count == 0)
            {
                return;
            }
            // Read without removing, so a cancelled or failed undo leaves it at the end of the
            // list.
            var command = undoHistory.Last.Value;
            if (isCancelled(true, command))
            {
                return;
            }
            try
            {
                command.Undo(executorId);
            }
            catch (Exception e)
            {
                OnCommandFailed?.Invoke(command, e);
                return;
            }
            // Moved only after a successful undo; a later Redo executes it again.
            undoHistory.RemoveLast();
            redoHistory.Push(command);
            raiseUndoLevelsChanged();
        }

        public void Redo()
        {
            if (undoRestricted || redoHistory.Count == 0)
            {
                return;
            }
            // Peeked so that a cancelled or failed redo keeps it on the stack.
            var command = redoHistory.Peek();
            if (isCancelled(false, command))
            {
                return;
            }
            try
            {
                command.Execute(executorId);
            }
            catch (Exception e)
            {
                OnCommandFailed?.Invoke(command, e);
                return;
            }
            redoHistory.Pop();
            // Unlike a new command, a redo leaves the remaining redo entries in place.
            undoHistory.AddLast(command);
            raiseUndoLevelsChanged();
        }

        public void ClearHistory()
        {
            undoHistory.Clear();
            redoHistory.Clear();
            raiseUndoLevelsChanged();
        }

        public void ClearRedoHistory()
        {
            redoHistory.Clear();
            raiseUndoLevelsChanged();
        }

        public void SaveChangesApplyPoint()
        {
            hasChangesApplyPoint = true;
            // Stores the command itself, not a count: undoing past it and redoing back returns to
            // the point, while another command recorded in that slot does not.
            changesApplyPoint = undoHistory.Count > 0 ? undoHistory.Last.Value : null;
        }

        /// <summary>
        /// True while the last command in the undo history is the one that was last when the point
        /// was saved (with no point saved, while the history is empty).
        /// </summary>
        public bool IsAtChangesApplyPoint()
        {
            var current = undoHistory.Count > 0 ? undoHistory.Last.Value : null;
            // Example: the point is saved after A and B, so it is B. After an undo the last entry
            // is A and the result is false; after a redo it is B and true. With no saved point,
            // only an empty history counts.
            return hasChangesApplyPoint ? ReferenceEquals(current, changesApplyPoint) : current == null;
        }

        private bool isCancelled(bool isUndo, IUndoableAvCommand command)
        {
            bool cancelling = false;
            var handlers = OnUndoLevelsChanging;
            if (handlers != null)
            {
                // Every handler is called with the same ref flag, so any of them can cancel; later
                // handlers still run and see the flag.
                foreach (UndoLevelChangingEventHandler handler in handlers.GetInvocationList())
                {
                    // The counts passed are those from before the undo or redo.
                    handler(UndoCount, RedoCount, isUndo, command, ref cancelling);
                }
            }
            return cancelling;
        }

        private bool trimHistory()
        {
            bool trimmed = false;
            // Example: a limit of 3 with 5 entries removes the first two.
            while (undoHistory.Count > Math.Max(0, maxUndoLimitHistory))
            {
                undoHistory.RemoveFirst();
                trimmed = true;
            }
            return trimmed;
        }

        private void raiseUndoLevelsChanged()
        {
            OnUndoLevelsChanged?.Invoke(UndoCount, RedoCount);
        }
    }
}
