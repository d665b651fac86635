using System;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Represent in-session gathered information about the final evaluation for one entity
    /// </summary>
    [Serializable]
    public class EntityEvaluation : ISerializable
    {
        // data
        private string competency;
        private string assessorNotes;

        // properties

        /// <summary>
        /// Change notification event
        /// </summary>
        public event Action<string> OnChange;

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected EntityEvaluation(SerializationInfo original_info, StreamingContext context)
        {
            // Both keys read below must match GetObjectData.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(EntityEvaluation));

            // The competency is stored under the finalAssessment key, not under its field name.
            // Keep this key identical to the one in GetObjectData.
            competency = info.GetString("EntityEvaluation_finalAssessment");
            assessorNotes = info.GetString("EntityEvaluation_assessorNotes");
        }

        /// <summary>
        /// Serialization support
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(EntityEvaluation));

            // Pairs with the finalAssessment key read in the deserialization constructor.
            info.AddValue("EntityEvaluation_finalAssessment", competency);
            info.AddValue("EntityEvaluation_assessorNotes", assessorNotes);
        }

        /// <summary>
        /// Default constructor, uncompetent assessment
        /// </summary>
        public EntityEvaluation()
            : this(null) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="competency">competency of this entity, null for uncompetent (not competent)</param>
        public EntityEvaluation(string competency)
        {
            this.competency = competency;
            // Notes start as an empty string here. The two-argument constructor stores whatever it
            // is given, including null.
            assessorNotes = "";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="competency">competency of this entity, null for uncompetent (not competent)</param>
        public EntityEvaluation(string competency, string assessorNotes)
        {
            this.competency = competency;
            this.assessorNotes = assessorNotes;
        }

        /// <summary>
        /// User's response to the question
        /// </summary>
        public string Competency
        {
            get { return competency; }
        }

        /// <summary>
        /// Set the user's response
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="newCompetency"></param>
        public void SetCompetency(string executorId, string newCompetency)
        {
            // only change if different
            if (competency != newCompetency)
            {
                // assign new value
                competency = newCompetency;

                // tell the standard way
                fireChanged(executorId);
            }
        }

        /// <summary>
        /// User's response to the question
        /// </summary>
        public string AssessorNotes
        {
            get { return assessorNotes; }
        }

        /// <summary>
        /// Set the user's response
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="newAssessorNotes"></param>
        public void SetAssessorNotes(string executorId, string newAssessorNotes)
        {
            // only change if different
            if (assessorNotes != newAssessorNotes)
            {
                // assign new value
                assessorNotes = newAssessorNotes;

                // tell the standard way
                fireChanged(executorId);
            }
        }

        /// <summary>
        /// Set the entire entity evaluation as one
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="finalAssessment"></param>
        /// <param name="finalAssessorNotes"></param>
        public void SetEvaluation(string executorId, string finalAssessment, string finalAssessorNotes)
        {
            // only change if different
            if (competency != finalAssessment || assessorNotes != finalAssessorNotes)
            {
                // assign new value
                competency = finalAssessment;
                // One change event covers both fields, and it fires only if either of them
                // differs.
                assessorNotes = finalAssessorNotes;

                // tell the standard way
                fireChanged(executorId);
            }
        }

        // fire the event modification event
        private void fireChanged(string executorId)
        {
            if (OnChange != null)
            {
                // Handlers run synchronously. EntityAssessmentTask relays them upward as
                // StateChanged.
                OnChange(executorId);
            }
        }
    }
}
