/*
 * Callback passed a StopwatchNotifier and a duration.
 */
using System;

namespace R3.Avalanche.Types
{
    public delegate void StopwatchNotificationEventHandler(StopwatchNotifier stopwatch, TimeSpan duration);
}
