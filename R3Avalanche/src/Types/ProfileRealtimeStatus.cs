/*
 * Serializable flag recording whether a profile is running, fixed at construction.
 */
using System;
using System.ServiceModel;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class ProfileRealtimeStatus
    {
        public bool IsRunning { get; private set; }

        public ProfileRealtimeStatus(bool isRunning)
        {
            IsRunning = isRunning;
        }
    }
}
