using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A lock on shared data, held until it is disposed.
    /// </summary>
    public interface ISharingLock : IDisposable
    {
    }
}
