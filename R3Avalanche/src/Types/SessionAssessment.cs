/*
 * Holds the assessment state of one session: its SessionMarkings, its AssessmentJob, a finalised
 * flag and free-form JSON custom data. Binary serialization goes through Versioning wrappers with
 * prefixed keys, and the custom data travels as a JSON string that is parsed back on load.
 * CopyDetailsFrom updates this object in place from another: it reuses existing markings and job
 * objects where both sides have them and builds new ones only where this side is null. Changing
 * IsAssessmentFinalised raises OnFinalizedChanged, but only on an actual change.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

using R3.Avalanche.Utils;
using Newtonsoft.Json.Linq;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class SessionAssessment : ISerializable
    {
        /// <summary>
        /// Null until assigned or copied in; the default constructor leaves it null.
        /// </summary>
        private SessionMarkings sessionMarkings;
        private AssessmentJob assessmentJob;
        private bool isAssessmentFinalised;
        /// <summary>
        /// Kept as a non-null JObject by every constructor, so the CustomData getter normally has
        /// something to return.
        /// </summary>
        private JObject _customData;

        /// <summary>
        /// Raised with a null EventArgs whenever IsAssessmentFinalised flips value.
        /// </summary>
        public event EventHandler OnFinalizedChanged;

        #region ISerializable Members

        /// <summary>
        /// Serialization ctor required by ISerializable
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected SessionAssessment( SerializationInfo original_info, StreamingContext context )
        {
            // Reads go through the versioning deserializer, so the keys below must stay identical
            // to those written in GetObjectData.
            var info = Versioning.GetDeserializer(original_info, context, typeof(SessionAssessment));

            sessionMarkings = info.GetValue("SessionAssessment_sessionMarkings", typeof(SessionMarkings)) as SessionMarkings;
            assessmentJob = info.GetValue("SessionAssessment_assessmentJob", typeof(AssessmentJob)) as AssessmentJob;
            isAssessmentFinalised = info.GetBoolean("SessionAssessment_isAssessmentFinalised");
            // Custom data is optional in the stream; a null string means it was absent, and the
            // object then gets an empty JObject rather than null.
            string customDataJson = info.GetString("SessionAssessment_customData", null);
            _customData = customDataJson != null ? JObject.Parse(customDataJson) : new JObject();
        }

        public virtual void GetObjectData( SerializationInfo original_info, StreamingContext context )
        {
            var info = Versioning.GetSerializer(original_info, context, typeof(SessionAssessment));

            info.AddValue("SessionAssessment_sessionMarkings", sessionMarkings);
            info.AddValue("SessionAssessment_assessmentJob", assessmentJob);
            info.AddValue("SessionAssessment_isAssessmentFinalised", isAssessmentFinalised);
            // Stored as JSON text so the deserializing constructor can rebuild it with
            // JObject.Parse.
            info.AddValue("SessionAssessment_customData", _customData.ToString());
        }

        #endregion ISerializable Members

        /// <summary>
        /// Default constructor
        /// </summary>
        public SessionAssessment()
        {
            sessionMarkings = null;
            assessmentJob = null;
            _customData = new JObject();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="reference"></param>
        public SessionAssessment( SessionAssessment reference )
            : this()
        {
            // The copy constructor goes through the same in-place copy routine as later updates,
            // passing the scenario assessor executor id as the executor.
            CopyDetailsFrom(ClientConstants.SCENARIO_ASSESSOR_EXECUTOR_ID, reference);
        }

        /// <summary>
        /// Copies all the members of a reference SessionAssessment object into this object.
        /// </summary>
        /// <param name="reference"></param>
        public void CopyDetailsFrom( string executorId, SessionAssessment reference)
        {
            SessionMarkings referenceMarkings = reference.sessionMarkings;
            if (referenceMarkings == null)
            {
                this.sessionMarkings = null;
            }
            else if (this.sessionMarkings == null)
            {
                this.sessionMarkings = new SessionMarkings(referenceMarkings);
            }
            else
            {
                this.sessionMarkings.CopyDetailsFrom(executorId, referenceMarkings);
            }

            AssessmentJob referenceAssessmentJob = reference.assessmentJob;
            if (referenceAssessmentJob == null)
            {
                this.assessmentJob = null;
            }
            else if (this.assessmentJob == null)
            {
                this.assessmentJob = new AssessmentJob(referenceAssessmentJob);
            }
            else
            {
                this.assessmentJob.CopyDetailsFrom(referenceAssessmentJob);
            }

            // Static object.Equals skips the copy when both sides are the same instance or both
            // null; otherwise a new JObject is built from the reference's data instead of sharing
            // its instance.
            if (!Equals(this._customData, reference._customData))
            {
                this._customData = reference._customData != null ? new JObject(reference._customData) : null;
            }
        }

        #region Public properties

        public SessionMarkings SessionMarkings
        {
            get { return sessionMarkings; }
            set { sessionMarkings = value; }
        }

        public AssessmentJob AssessmentJob
        {
            get { return assessmentJob; }
            set { assessmentJob = value; }
        }

        public JObject CustomData
        {
            get
            {
                if (_customData == null)
                {
                    // Calls Devel.DebuggerBreak when the data is null, then still returns the null
                    // value.
                    Devel.DebuggerBreak();
                }

                return _customData;
            }
        }

        public bool IsAssessmentFinalised
        {
            get { return isAssessmentFinalised; }
            set
            {
                // Assigning the current value is a no-op, so handlers fire only on a real
                // transition.
                if (isAssessmentFinalised != value)
                {
                    isAssessmentFinalised = value;
                    fireFinalizedChanged();
                }
            }
        }

        private void fireFinalizedChanged()
        {
            // Checks for subscribers first because invoking a delegate with none attached would
            // throw.
            if (OnFinalizedChanged != null)
            {
                OnFinalizedChanged(this, null);
            }
        }

        #endregion Public properties
    }
}
