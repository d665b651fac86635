/*
 * A read-only session id, elapsed session time and current scenario time.
 */
using System;

namespace R3.Avalanche.Types
{
    public interface IClientSessionInformationSource 
    {
        DateTime ScenarioTime { get; }

        TimeSpan SessionTime { get; }

        int SessionId { get; }
    }
}
