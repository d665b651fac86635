/*
 * Declares a writer that opens or creates a file with an initial state, appends diffs stamped with
 * a time and an author, and closes.
 */
using System;
using ObjectSynchronization;

namespace R3.Avalanche.Types
{
    public interface IDiffStreamWriter<T> where T : IDiffValueType
    {
        void OpenOrCreate(string fileName, T initialState);
        void WriteDiff(TimeSpan time, string changedBy, T nextState);
        void Close();
    }
}
