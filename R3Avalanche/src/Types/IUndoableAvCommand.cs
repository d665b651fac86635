/*
 * Extends a command with Undo, which takes the id of whoever runs it.
 */
namespace R3.Avalanche.Types
{
    public interface IUndoableAvCommand : IAvCommand
    {
        void Undo(string executorId);
    }
}
