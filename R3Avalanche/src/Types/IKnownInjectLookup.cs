using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Gives the injects known in the current session, so that an item can find the inject it came from.
    /// </summary>
    public interface IKnownInjectLookup
    {
        IEnumerable<ScenarioEvent> KnownInjects { get; }
    }
}
