/*
 * Holds when an assessment criterion is expected to be met, as a TimeCriterionRange plus a
 * duration in seconds. Binary serialization writes both values under prefixed keys through the
 * Versioning helpers, and the protected constructor reads the same keys back. Equals compares both
 * fields. AssessmentCriterion relies on it in Equals and SimilarTo, and copies a TimeCriterion by
 * building a new instance and then setting its duration.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// AssessmentCriterion's default constructor uses AnyTime, and its constructor that takes an
    /// event id uses AnyTimeFollowingSpecifiedEvent.
    /// </summary>
    public enum TimeCriterionRange { AnyTime, BeforeSpecifiedPoint, AfterSpecifiedPoint, DuringSpecifiedPeriod,
        AnyTimeFollowingSpecifiedEvent}

    [Serializable()]
    public class TimeCriterion : ISerializable
    {
        /// <summary>
        /// The duration starts at 0, so callers that need another duration set DurationInSeconds
        /// afterwards.
        /// </summary>
        public TimeCriterion(TimeCriterionRange timeRange)
        {
            this.timeRange = timeRange;
            this.durationInSeconds = 0;
        }
        #region Serialization tracking and compatibility operations
        /// <summary>
        /// Constructor used when deserializing session file
        /// </summary>
        /// <param name="original_info"></param>
        /// <param name="context"></param>
        protected TimeCriterion(SerializationInfo original_info, StreamingContext context)
        {
            // The keys read here must match the ones written in GetObjectData; renaming either
            // side stops saved data from loading.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(TimeCriterion));

            durationInSeconds = info.GetInt32("TimeCriterion_durationInSeconds");
            timeRange = (TimeCriterionRange)info.GetValue("TimeCriterion_timeRange", typeof(TimeCriterionRange));
        }

        /// <summary>
        /// Serialization function, which works like serializing a struct
        /// </summary>
        /// <param name="original_info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(
          SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(TimeCriterion));

            info.AddValue("TimeCriterion_durationInSeconds", durationInSeconds);
            info.AddValue("TimeCriterion_timeRange", timeRange);
        }
        #endregion Serialization tracking and compatibility operations

        #region Public

        public TimeCriterionRange TimeRange
        {
            get
            {
                return timeRange;
            }
            set
            {
                timeRange = value;
            }
        }

        public int DurationInSeconds
        {
            get
            {
                return durationInSeconds;
            }
            set
            {
                durationInSeconds = value;
            }
        }
        #endregion Public

        /// <summary>
        /// A reference-equal object matches at once. Otherwise both the duration and the range must
        /// match: AnyTime with 0 equals a separately built AnyTime with 0, but not
        /// AfterSpecifiedPoint with 0. A null argument, or one that is not a TimeCriterion, gives
        /// false.
        /// </summary>
        public override bool Equals(Object obj) 
        {
            if ((object)this == obj)
                return true;
            TimeCriterion other = obj as TimeCriterion;
            if (other == null) return false;
            if (durationInSeconds != other.durationInSeconds) return false;
            if (timeRange != other.timeRange) return false;
            return true;
        }    

        #region Private

        /// <summary>
        /// This value has no range check, so negative values are stored and compared as given.
        /// </summary>
        private int durationInSeconds;
        private TimeCriterionRange timeRange;
      #endregion Private
    }

}
