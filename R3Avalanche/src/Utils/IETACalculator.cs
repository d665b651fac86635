/*
 * Progress-based estimator: Reset clears it, Update feeds progress, and it exposes an ETA time and
 * an ETR remaining span.
 */
using System;

namespace R3.Avalanche.Utils
{
    public interface IETACalculator
    {
        void Reset();

        void Update(float progress);

        bool ETAIsAvailable { get; }

        DateTime ETA { get; }

        TimeSpan ETR { get; }
    }
}
