/*
 * Undoable whiteboard edit commands: each one fetches the whiteboard by its key from the
 * controller, changes that WhiteboardState and hands it back with SubmitWhiteboardModification,
 * and does nothing when the fetch returns null. A command keeps what its Undo needs, taken either
 * from its constructor arguments or from what Execute recorded. Undo for the remove-items and
 * caption commands therefore depends on Execute having run first. WhiteboardCommandBase holds the
 * controller, key and author name shared by the four subclasses and supplies empty Execute and
 * Undo bodies.
 */
using R3.Avalanche.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ink;

namespace R3.Avalanche.Whiteboard
{
    /// <summary>
    /// Base for the concrete commands; its own Execute and Undo do nothing, so a subclass that does
    /// not override them is a no-op.
    /// </summary>
    public class WhiteboardCommandBase : IUndoableAvCommand
    {
        protected WhiteboardController controller;
        protected WhiteboardKey whiteboardKey;
        /// <summary>
        /// Author name stored with added strokes; the executorId passed to Execute and Undo is not
        /// used by any command here.
        /// </summary>
        protected string executedBy;

        public WhiteboardCommandBase(WhiteboardController controller, WhiteboardKey whiteboardKey, string executedBy)
        {
            this.controller = controller;
            this.whiteboardKey = whiteboardKey;
            this.executedBy = executedBy;
        }


        public virtual void Execute(string executorId)
        {
        }

        /// <summary>
        /// Never set in this class, so it reads null unless a subclass overrides it, as every
        /// subclass here does.
        /// </summary>
        public virtual string FailureMessage { get; private set; }

        public virtual void Undo(string executorId)
        {
        }
    }

    public class WhiteboardAddStrokesCommand : WhiteboardCommandBase
    {
        WhiteboardInkItem addedStrokes;

        public WhiteboardAddStrokesCommand(WhiteboardController controller, WhiteboardKey whiteboardKey, string executedBy, StrokeCollection strokesToAdd)
            : base(controller, whiteboardKey, executedBy)
        {
            // The ink item and its Guid are created once here, so Undo removes exactly the item
            // Execute added, and running Execute again after Undo re-adds it under the same Guid.
            addedStrokes = new WhiteboardInkItem( Guid.NewGuid(), executedBy, strokesToAdd );
        }

        public override void Execute(string executorId)
        {
            WhiteboardState whiteboard = controller.GetWhiteboard(whiteboardKey);
            if( whiteboard != null && addedStrokes != null )
            {
                whiteboard.UpdateWhiteboardItem(new[] { addedStrokes });
                controller.SubmitWhiteboardModification(whiteboard);
            }
        }

        public override string FailureMessage
        {
            get { return "Cannot draw lines on the whiteboard"; }
        }

        public override void Undo(string executorId)
        {
            WhiteboardState whiteboard = controller.GetWhiteboard(whiteboardKey);
            if( whiteboard != null && addedStrokes != null)
            {
                // Removes by Guid rather than by strokes, relying on the Guid fixed in the
                // constructor.
                whiteboard.RemoveItems(new[]{addedStrokes.Guid});
                controller.SubmitWhiteboardModification(whiteboard);
            }
        }
    }


    public class WhiteboardRemoveStrokesCommand : WhiteboardCommandBase
    {
        StrokeCollection strokesToRemove;

        public WhiteboardRemoveStrokesCommand(WhiteboardController controller, WhiteboardKey whiteboardKey, string executedBy, StrokeCollection strokesToRemove)
            : base(controller, whiteboardKey, executedBy)
        {
            this.strokesToRemove = strokesToRemove;
        }

        public override void Execute(string executorId)
        {

            WhiteboardState whiteboard = controller.GetWhiteboard(whiteboardKey);
            if (whiteboard != null)
            {
                // Any exception from RemoveStrokes or the submission is caught and dropped, so
                // Execute returns normally; if RemoveStrokes throws, nothing is submitted.
                try
                {
                    whiteboard.RemoveStrokes(strokesToRemove);
                    controller.SubmitWhiteboardModification(whiteboard);
                }
                catch (Exception)
                {
                }
            }
        }

        public override string FailureMessage
        {
            get { return "Cannot erase lines from the whiteboard"; }
        }

        public override void Undo(string executorId)
        {
            WhiteboardState whiteboard = controller.GetWhiteboard(whiteboardKey);
            if( whiteboard != null )
            {
                // Puts the same stroke collection back, attributed to executedBy, the command's
                // author.
                whiteboard.AddStrokes( executedBy, strokesToRemove );
                controller.SubmitWhiteboardModification(whiteboard);
            }
        }
    }

    public class WhiteboardRemoveItemsCommand : WhiteboardCommandBase
    {
        IEnumerable<Guid> itemIdsToRemove;
        List<IWhiteboardItem> removedItems;

        public WhiteboardRemoveItemsCommand(WhiteboardController controller, WhiteboardKey whiteboardKey, string executedBy, IEnumerable<Guid> itemIdsToRemove)
            : base(controller, whiteboardKey, executedBy)
        {
            this.itemIdsToRemove = itemIdsToRemove;
        }

        public override void Execute(string executorId)
        {
            WhiteboardState wbState = controller.GetWhiteboard(whiteboardKey);

            if( wbState != null )
            {
                // A fresh list on each Execute, so Undo restores only what the latest run removed.
                removedItems = new List<IWhiteboardItem>();

                foreach( var guid in itemIdsToRemove )
                {
                    // Items are captured before RemoveItems runs; ids with no matching item are
                    // skipped, so only items that existed can be restored.
                    var removedItem = wbState.GetItem( guid);
                    if (removedItem != null)
                        removedItems.Add( removedItem);
                }

                wbState.RemoveItems(itemIdsToRemove);
                controller.SubmitWhiteboardModification(wbState);
            }
        }

        public override string FailureMessage
        {
            get { return "Cannot remove items"; }
        }

        public override void Undo(string executorId)
        {
            // Nothing to restore if Execute never ran, found no whiteboard, or matched none of the
            // ids.
            if( removedItems != null && removedItems.Any())
            {
                WhiteboardState wbState = controller.GetWhiteboard(whiteboardKey);

                if (wbState != null)
                {
                    wbState.AddItemsThatDontAlreadyExist(removedItems);

                    controller.SubmitWhiteboardModification(wbState);
                }
            }
        }
    }

    public class WhiteboardChangeTitleCaptionCommand : WhiteboardCommandBase
    {
        string oldCaption;
        string newCaption;

        public WhiteboardChangeTitleCaptionCommand(WhiteboardController controller, WhiteboardKey whiteboardKey, string executedBy, string newCaption)
            : base(controller, whiteboardKey, executedBy)
        {
            this.newCaption = newCaption;
        }

        public override void Execute(string executorId)
        {
            WhiteboardState wbState = controller.GetWhiteboard(whiteboardKey);

            if (wbState != null)
            {
                // The previous caption is recorded at execute time rather than at construction, so
                // Undo returns to whatever the title was just before this command ran.
                oldCaption = wbState.TitleCaption;
                wbState.TitleCaption = newCaption;
                controller.SubmitWhiteboardModification(wbState);
            }
        }

        public override string FailureMessage
        {
            // Includes the requested caption, e.g. "Cannot change whiteboard title caption to
            // 'Plan'" when newCaption is "Plan".
            get { return string.Format("Cannot change whiteboard title caption to '{0}'", newCaption); }
        }

        public override void Undo(string executorId)
        {
            WhiteboardState wbState = controller.GetWhiteboard(whiteboardKey);

            if (wbState != null)
            {
                wbState.TitleCaption = oldCaption;
                controller.SubmitWhiteboardModification(wbState);
            }
        }
    }
}
