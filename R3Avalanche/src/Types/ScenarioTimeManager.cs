/*
 * Converts elapsed session time to scenario clock time. It uses a start point and a list of time
 * warps, each of which jumps the clock to a new date at a given session time. The warps are kept
 * sorted by session time, and lookups walk them to the last warp at or before the requested time.
 * Every list access happens under syncRoot. GetObjectData does not write syncRoot, and
 * OnDeserialization gives it a new object after loading. The serialization key names must match
 * between GetObjectData and the serialization constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class ScenarioTimeManager : ISessionToScenarioTimeConverter, ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// Pairs a session time with the scenario date and time the clock jumps to at that moment.
        /// </summary>
        [Serializable]
        private struct TimeWarp
        {
            private TimeSpan timeOfWarp;
            private DateTime warpToDateTime;

            public TimeWarp(TimeSpan timeOfWarp, DateTime newDateTime)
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

        /// <summary>
        /// Sits at session time zero and holds the scenario start date. It is not part of
        /// timeWarps, so RemoveLastTimewarp never removes it.
        /// </summary>
        private TimeWarp scenarioStartTimeWarp;
        //sorted ascending by warp time
        private List<TimeWarp> timeWarps;

        private object syncRoot = new object();

        #region Constructors

        public ScenarioTimeManager(DateTime scenarioStartTime)
        {
            scenarioStartTimeWarp = new TimeWarp(TimeSpan.Zero, scenarioStartTime);
            timeWarps = new List<TimeWarp>();
        }

        #endregion

        #region Serialization

        protected ScenarioTimeManager(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (ScenarioTimeManager));
            // These key strings must stay identical to those in GetObjectData. Renaming either one
            // stops stored data from loading.
            scenarioStartTimeWarp = (TimeWarp) info.GetValue("ScenarioTimeManager_scenarioStartTimeWarp", typeof (TimeWarp));
            timeWarps = (List<TimeWarp>) info.GetValue("ScenarioTime_timeWarps", typeof (List<TimeWarp>));
        }

        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (ScenarioTimeManager));
            info.AddValue("ScenarioTimeManager_scenarioStartTimeWarp", scenarioStartTimeWarp);
            info.AddValue("ScenarioTime_timeWarps", timeWarps);
        }

        #endregion

        public void OnDeserialization(object sender)
        {
            this.syncRoot = new object();
        }

        public void AddTimeWarp(TimeSpan sessionTime, DateTime timeWarpDestination)
        {
            lock (syncRoot)
            {
                timeWarps.Add(new TimeWarp(sessionTime, timeWarpDestination));

                // Re-sorts after each add so the early break in the lookups stays correct.
                // List.Sort is not stable, so two warps at the same session time may end up in
                // either order.
                timeWarps.Sort(compareTimeWarps);
            }
        }

        public DateTime GetScenarioTimeFrom(ScenarioType scenarioType, TimeSpan sessionTime)
        {
            lock (syncRoot)
            {
                TimeWarp lastTimeWarpPassed = scenarioStartTimeWarp;

                foreach (TimeWarp timeWarp in timeWarps)
                {
                    // Stops at the first warp later than sessionTime, which relies on the
                    // ascending order.
                    if (timeWarp.TimeOfWarp <= sessionTime)
                    {
                        lastTimeWarpPassed = timeWarp;
                    }
                    else
                    {
                        break;
                    }
                }

                // A tabletop exercise returns the warp date without adding elapsed time, so its
                // clock moves only at warps.
                if (scenarioType == ScenarioType.TabletopExercise)
                {
                    return lastTimeWarpPassed.WarpToDateTime;
                }

                // Example: the start is 09:00, with a warp at session 10 min to 14:00. Session 25
                // min gives 14:00 + 15 min = 14:15, and session 5 min gives 09:05.
                return lastTimeWarpPassed.WarpToDateTime + (sessionTime - lastTimeWarpPassed.TimeOfWarp);
            }
        }

        private static int compareTimeWarps(TimeWarp x, TimeWarp y)
        {
            return Comparer<TimeSpan>.Default.Compare(x.TimeOfWarp, y.TimeOfWarp);
        }

        /// <summary>
        /// Removes the latest warp at or before sessionTime. With warps at 10 and 20 min and
        /// sessionTime 15 min, the 10 min warp goes. Nothing is removed if none has passed.
        /// </summary>
        public void RemoveLastTimewarp(TimeSpan sessionTime)
        {
            lock (syncRoot)
            {
                int lastPassedTimewarpIndex = -1;
                for (int i = 0; i < timeWarps.Count; i++)
                {
                    if (timeWarps[i].TimeOfWarp <= sessionTime)
                    {
                        lastPassedTimewarpIndex = i;
                    }
                    else
                    {
                        break;
                    }
                }
                if(lastPassedTimewarpIndex != -1)
                {
                    timeWarps.RemoveAt(lastPassedTimewarpIndex);
                }
            }
        }
    }
}
