using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Holds no count; the N for MultiRandom has to be kept alongside it.
    /// </summary>
    [Serializable]
    public enum ScenarioTargetQuantity
    {
        /// <summary>Target everything in the zone</summary>
        AllInZone,

        /// <summary>Target N random items in the zone</summary>
        MultiRandom,

        /// <summary>Target 1 random item in the zone</summary>
        OneRandom
    }
}
