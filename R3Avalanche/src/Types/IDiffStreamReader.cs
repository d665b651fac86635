/*
 * Declares a disposable reader: Open a file by name, then call ReadNextState to get each
 * successive frame.
 */
using System;
using System.ServiceModel;
using ObjectSynchronization;

namespace R3.Avalanche.Types
{
    public interface IDiffStreamReader<T> : IDisposable where T : IDiffValueType
    {
        void Open(string fileName);
        DiffStreamFrame<T> ReadNextState();
    }
}
