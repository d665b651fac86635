/*
 * Serializable reply to a ready-to-resume notice, carrying the latest SimArenaState.
 */
using System;
using JetBrains.Annotations;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class NotifyUserReadyToResumeResponse
    {
        public SimArenaState LatestSimArenaState { [UsedImplicitly] get; [UsedImplicitly] set; }
    }
}
