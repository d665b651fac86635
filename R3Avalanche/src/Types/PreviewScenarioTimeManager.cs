/*
 * Converts elapsed session time into scenario clock time for a preview, where time warps make the
 * scenario clock jump at given session offsets. Warps come either from an explicit
 * offset-to-content dictionary or from the timewarp content on a region's scenario events. They
 * are turned into absolute points of session offset and scenario time, chained from the start time
 * in offset order. GetScenarioTimeFrom picks the last point strictly before the requested session
 * time and, except for tabletop exercises, adds the time elapsed since that point. One lock guards
 * the warp list during building, lookup and removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    public class PreviewScenarioTimeManager : ISessionToScenarioTimeConverter
    {
        /// <summary>
        /// Anchor at session offset zero that holds the scenario start time, used whenever no warp
        /// precedes the requested session time.
        /// </summary>
        private TimeWarp scenarioStartTimeWarp;
        /// <summary>
        /// Kept sorted by session offset, because the lookup and removal loops stop at the first
        /// warp past the requested time.
        /// </summary>
        private List<TimeWarp> timeWarps = new List<TimeWarp>();
        private readonly object syncRoot = new object();

        public PreviewScenarioTimeManager(DateTime scenarioStartTime, ScenarioType scenarioType, Dictionary<TimeSpan, TimeWarpContent> timeWarpParameters)
        {
            initialise(scenarioStartTime, scenarioType, timeWarpParameters);
        }

        private void initialise(DateTime scenarioStartTime, ScenarioType scenarioType, Dictionary<TimeSpan, TimeWarpContent> timeWarpParameters)
        {
            scenarioStartTimeWarp = new TimeWarp(TimeSpan.Zero, scenarioStartTime);
            // Replaces both the anchor and the list, so any warps that were already present are
            // discarded.
            timeWarps = new List<TimeWarp>();
            AddTimeWarps(scenarioType, timeWarpParameters);
        }

        public PreviewScenarioTimeManager(Scenario scenario, ScenarioRegion currentRegion)
        {
            // With no region the anchor stays the default struct (zero offset, DateTime.MinValue)
            // and the list stays empty, so lookups return DateTime.MinValue plus the session time,
            // or plain DateTime.MinValue for a tabletop exercise.
            if (currentRegion == null)
            {
                return;
            }

            var timewarpSessionTimes = getSessionTimeOfTimewarps(currentRegion);
            // A start time left at DateTime.MinValue falls back to the current local time at
            // construction.
            var scenarioStartTime = scenario.Details.StartTime == DateTime.MinValue ? DateTime.Now : scenario.Details.StartTime;
            initialise(scenarioStartTime, scenario.Details.ScenarioType, timewarpSessionTimes);
        }

        private static Dictionary<TimeSpan, TimeWarpContent> getSessionTimeOfTimewarps(ScenarioRegion region)
        {
            var items = region.GetAllItems();
            if (items == null)
            {
                return new Dictionary<TimeSpan, TimeWarpContent>();
            }
            // Every item must be a ScenarioEvent or Cast throws. Keeping one event per
            // TimeInSeconds also means ToDictionary below never sees a duplicate key.
            var timewarps = from inject in items.Cast<ScenarioEvent>()
                            where (inject.TimewarpContent != null)
                            group inject by inject.TimeInSeconds into injectsPerTimeSlot     // only one time warp per inject timeslot can occur, so if already a timewarp in this timeslot, skip others 
                            select injectsPerTimeSlot.First();

            return timewarps.ToDictionary(inject => TimeSpan.FromSeconds(inject.TimeInSeconds), inject => inject.TimewarpContent);
        }

        private void AddTimeWarps(ScenarioType scenarioType, Dictionary<TimeSpan, TimeWarpContent> timeWarpParameters)
        {
            if (timeWarpParameters == null)
            {
                return;
            }

            lock (syncRoot)
            {
                // Each warp is computed from the one before it, so the parameters are walked in
                // ascending offset order starting from the anchor.
                DateTime previousDateTime = scenarioStartTimeWarp.WarpToDateTime;
                TimeSpan time = scenarioStartTimeWarp.TimeOfWarp;

                foreach (var timeWarp in timeWarpParameters.OrderBy(k => k.Key))
                {
                    var timeIncreaseContent = timeWarp.Value;

                    // Example: a non-tabletop scenario starting at 09:00 with a warp at 10 minutes
                    // first lets the clock run to 09:10 and then applies the content. A tabletop
                    // exercise ignores elapsed session time and applies the content to 09:00
                    // directly.
                    var newDateTime = (scenarioType==ScenarioType.TabletopExercise) ? timeIncreaseContent.ApplyTo(previousDateTime) : timeIncreaseContent.ApplyTo(previousDateTime + (timeWarp.Key - time));

                    TimeWarp newTimeWarp = new TimeWarp(timeWarp.Key, newDateTime);

                    timeWarps.Add(newTimeWarp);
                    previousDateTime = newDateTime;
                    time = timeWarp.Key;
                }

                // Keeps the list ordered by offset for the early breaks in GetScenarioTimeFrom and
                // RemoveLastTimewarp.
                timeWarps.Sort(compareTimeWarps);
            }
        }

        public DateTime GetScenarioTimeFrom(ScenarioType scenarioType, TimeSpan sessionTime)
        {
            lock (syncRoot)
            {
                // A warp whose offset equals sessionTime is not yet in effect. Example: with warps
                // at 5 and 10 minutes, a session time of 10 minutes uses the 5-minute warp.
                var currentTimeWarpPoint = scenarioStartTimeWarp;
                foreach (var timeWarp in timeWarps)
                {
                    if (timeWarp.TimeOfWarp >= sessionTime)
                    {
                        break;
                    }

                    currentTimeWarpPoint = timeWarp;
                }

                if (scenarioType == ScenarioType.TabletopExercise)
                {
                    return currentTimeWarpPoint.WarpToDateTime;
                }

                // Example: the point (5 min, 11:00) with a session time of 8 minutes gives 11:03.
                return currentTimeWarpPoint.WarpToDateTime + (sessionTime - currentTimeWarpPoint.TimeOfWarp);
            }
        }

        /// <summary>
        /// Removes the latest warp whose offset is at or before sessionTime; unlike the lookup,
        /// equal offsets count here. Example: with warps at 5 and 10 minutes and sessionTime of 10
        /// minutes, the 10-minute warp is removed. The anchor is never removed, and nothing happens
        /// if no warp qualifies.
        /// </summary>
        public void RemoveLastTimewarp(TimeSpan sessionTime)
        {
            lock (syncRoot)
            {
                int lastIndex = -1;
                for (int i = 0; i < timeWarps.Count; ++i)
                {
                    if (timeWarps[i].TimeOfWarp > sessionTime)
                    {
                        break;
                    }

                    lastIndex = i;
                }

                if (lastIndex != -1)
                {
                    timeWarps.RemoveAt(lastIndex);
                }
            }
        }

        /// <summary>
        /// Orders by session offset through the non-generic default comparer, which boxes both
        /// TimeSpans.
        /// </summary>
        private static int compareTimeWarps(TimeWarp x, TimeWarp y)
        {
            return Comparer.Default.Compare(x.TimeOfWarp, y.TimeOfWarp);
        }

        /// <summary>
        /// Immutable pair of a session offset and the scenario time the clock jumps to at that
        /// offset.
        /// </summary>
        struct TimeWarp
        {
            private TimeSpan timeOfWarp;
            private DateTime warpToDateTime;

            public TimeWarp(TimeSpan timeOfWarp, DateTime newDateTime)
                : this()
            {
                this.timeOfWarp = timeOfWarp;
                warpToDateTime = newDateTime;
            }

            public TimeSpan TimeOfWarp
            {
                get { return timeOfWarp; }
            }

            public DateTime WarpToDateTime
            {
                get { return warpToDateTime; }
            }
        }
    }
}
