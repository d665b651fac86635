/*
 * A mutable pair of a target DateTime and a numeric event time, with a copy constructor, a shared
 * empty instance, and equality that compares both fields.
 */
using System;

namespace R3.Avalanche.Common {
    public class TimewarpEventCheckerInfo {
        private DateTime targetTime;
        private double eventTime;

        public TimewarpEventCheckerInfo(DateTime targetTime, double eventTime) {
            this.targetTime = targetTime;
            this.eventTime = eventTime;
        }

        /// <summary>
        /// Copies both fields; a null info throws NullReferenceException.
        /// </summary>
        public TimewarpEventCheckerInfo(TimewarpEventCheckerInfo info) {
            this.targetTime = info.targetTime;
            this.eventTime = info.eventTime;
        }

        public DateTime TargetTime {
            get { return targetTime; }
            set { targetTime = value; }
        }

        public double EventTime {
            get { return eventTime; }
            set { eventTime = value; }
        }

        /// <summary>
        /// One static instance shared by every user, with public setters, so assigning its
        /// properties changes it for all holders. The copy constructor gives an independent
        /// instance.
        /// </summary>
        public static readonly TimewarpEventCheckerInfo EMPTY_TIMEWARP_INFO = new TimewarpEventCheckerInfo(DateTime.MinValue, 0.0);

        /// <summary>
        /// Equal only to another TimewarpEventCheckerInfo, or a subclass, with the same targetTime
        /// and an exactly equal eventTime double.
        /// </summary>
        public override bool Equals(object obj) {
            TimewarpEventCheckerInfo compareObj = obj as TimewarpEventCheckerInfo;

            if (compareObj == null) {
                return false;
            } else if (this.targetTime != compareObj.targetTime) {
                return false;
            } else if (this.eventTime != compareObj.eventTime) {
                return false;
            } else {
                return true;
            }
        }
    }
}
