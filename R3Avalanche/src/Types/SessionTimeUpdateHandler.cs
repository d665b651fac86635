/*
 * Callback giving the elapsed time and the new session and scenario times.
 */
using System;

namespace R3.Avalanche.Types
{
    public delegate void SessionTimeUpdateHandler(TimeSpan time_passed, TimeSpan new_session_time, DateTime new_scenario_time);
}
