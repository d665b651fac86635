/*
 * Undoable command that replaces whiteboard items with new versions matched by Guid, adding any
 * whose Guid is not yet present. Execute records the prior version of each affected item before
 * applying the change, and Undo uses that record to put old versions back and to remove items that
 * did not exist before.
 */
using R3.Avalanche.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace R3.Avalanche.Whiteboard
{
    public class WhiteboardItemChangeCommand : IUndoableAvCommand
    {
        WhiteboardController controller;
        WhiteboardKey whiteboardKey;
        IEnumerable<IWhiteboardItem> previousStates;
        IEnumerable<IWhiteboardItem> newStates;

        public WhiteboardItemChangeCommand(WhiteboardController controller, WhiteboardKey whiteboardKey, IWhiteboardItem newState)
            : this(controller, whiteboardKey, new[] { newState }) { }

        public WhiteboardItemChangeCommand(WhiteboardController controller, WhiteboardKey whiteboardKey, IEnumerable<IWhiteboardItem> newStates)
        {
            this.controller = controller;
            this.whiteboardKey = whiteboardKey;
            this.newStates = newStates;
        }

        public void Execute(string executorId)
        {
            WhiteboardState whiteboardState = controller.GetWhiteboard(whiteboardKey);
            if (whiteboardState != null)
            {
                // Works on a new WhiteboardState built from the fetched one and submits that,
                // while Undo edits the fetched instance directly.
                whiteboardState = new WhiteboardState(whiteboardState);

                // ToArray takes the snapshot before UpdateWhiteboardItem runs; items with no
                // existing match are left out, which is how Undo tells new items from changed
                // ones.
                previousStates = newStates.Select(newState => whiteboardState.GetItem(newState.Guid)).Where(item => item != null).ToArray();
                whiteboardState.UpdateWhiteboardItem(newStates);
                controller.SubmitWhiteboardModification(whiteboardState);
            }
        }

        public string FailureMessage { get; set; }

        public void Undo(string executorId)
        {
            WhiteboardState whiteboardState = controller.GetWhiteboard(whiteboardKey);
            if (whiteboardState != null)
            {
                var itemsToRemove = new List<IWhiteboardItem>();
                var itemsToRestore = new List<IWhiteboardItem>();
                foreach (IWhiteboardItem newState in newStates)
                {
                    // Example: newStates holds A, which existed, and B, which is new;
                    // previousStates holds only the old A, so A is restored to its old version and
                    // B is removed.
                    IWhiteboardItem previous = previousStates.FirstOrDefault(ps => ps.Guid == newState.Guid);
                    if (previous == null)
                        itemsToRemove.Add(newState);
                    else
                        itemsToRestore.Add(previous);
                }
                whiteboardState.UpdateWhiteboardItem(itemsToRestore);
                whiteboardState.RemoveItems(itemsToRemove.Select(item=>item.Guid));

                controller.SubmitWhiteboardModification(whiteboardState);
            }
        }
    }
}
