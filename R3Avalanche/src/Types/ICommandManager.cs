/*
 * Declares an undo/redo command history. Commands are run or recorded against an executor id, Undo
 * and Redo move through the history, and events report level changes, failures and restriction
 * changes.
 */
using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Interface to provide access to a profile's "database" of historical audit trail of commands.
    /// </summary>
    public interface ICommandManager
    {
        event UndoLevelChangingEventHandler OnUndoLevelsChanging;
        event UndoLevelChangedEventHandler OnUndoLevelsChanged;
        event Action<IAvCommand, Exception> OnCommandFailed;
        event Action<bool> OnUndoRestrictedChanged;

        int RedoCount { get; }
        int UndoCount { get; }

        bool UndoRestricted { get; set; }
        int MaxUndoLimitHistory { get; set; }

        void ExecuteCommand(string executorId, IAvCommand command);
        /// <summary>
        /// Records a command that has already run, without running it again as ExecuteCommand
        /// would.
        /// </summary>
        void AddAlreadyExecutedCommand(string executorId, IAvCommand command);
        void Undo();
        void Redo();
        void ClearHistory();
        void ClearRedoHistory();

        /// <summary>
        /// Marks the current history position, which IsAtChangesApplyPoint later compares against.
        /// </summary>
        void SaveChangesApplyPoint();
        bool IsAtChangesApplyPoint();
    }
}
