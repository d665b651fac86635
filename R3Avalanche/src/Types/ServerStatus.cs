/*
 * Serializable server lifecycle states, from Stopped (0) through FailedToStart (5).
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public enum ServerStatus
    {
        Stopped,

        Starting,

        Active,

        ShuttingDown,

        Disposed,

        FailedToStart
    }
}
