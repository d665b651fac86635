/*
 * Callback passed shared object states from before and after a change, keyed by string.
 */
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public delegate void SharedObjectChangedEventHandler(Dictionary<string, object> oldStates, Dictionary<string, object> newStates);
}
