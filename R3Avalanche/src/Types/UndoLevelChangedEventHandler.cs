/*
 * Callback given the new undo and redo counts.
 */
namespace R3.Avalanche.Types
{
    public delegate void UndoLevelChangedEventHandler(int undoCount, int redoCount);
}
