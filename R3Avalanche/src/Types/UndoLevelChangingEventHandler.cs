/*
 * Undo/redo pre-change callback with counts, direction, the command, and a ref cancelling flag.
 */
namespace R3.Avalanche.Types
{
    public delegate void UndoLevelChangingEventHandler(int undoCount, int redoCount, bool isUndo, IUndoableAvCommand command, ref bool cancelling);
}
