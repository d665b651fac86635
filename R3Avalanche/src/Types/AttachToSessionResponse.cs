/*
 * Serializable reply to attaching to a session, carrying the active session's reference and its
 * initial state as two settable properties.
 */
using System;
using JetBrains.Annotations;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class AttachToSessionResponse
    {
        public ActiveSessionReference ActiveSessionReference { [UsedImplicitly] get; [UsedImplicitly] set; }

        public InitialSessionState InitialSessionState {[UsedImplicitly] get; [UsedImplicitly] set; }
    }
}
