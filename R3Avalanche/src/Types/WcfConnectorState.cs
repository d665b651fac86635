/*
 * States of a WCF connector, numbered 0 through 11. Created is 0, so a new, unset field reads as
 * Created.
 */
using System;

namespace R3.Avalanche.Types
{
    [Flags]
    public enum WcfConnectorState
    {
        Created = 0,

        CreatingProxy = 1,

        Connecting = 2,

        Connected = 3,

        ConnectedWithCallback = 4,

        ConnectionLost = 5,

        GivenUp = 6,

        ShuttingDown = 7,

        Disconnecting = 8,

        Disconnected = 9,

        ShutDown = 10,

        ShutDownServiceDisappeared = 11,
    }
}
