using System;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A task for evaluating an entity (not sub-entities etc.)
    /// </summary>
    [Serializable]
    public class EntityAssessmentTask : AssessmentTaskBase, ISerializable
    {
        // data
        private AssessableEntity entity;
        private bool completed = false;
        /// <summary>
        /// Gives every constructed task an evaluation to subscribe to. The deserialization
        /// constructor overwrites it with the stored one.
        /// </summary>
        private EntityEvaluation evaluation = new EntityEvaluation();
		
		/// <summary>
		/// Deserialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected EntityAssessmentTask(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
		{
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(EntityAssessmentTask));

            entity = (AssessableEntity)info.GetValue("EntityAssessmentTask_entity", typeof(AssessableEntity));
            // The evaluation lives under the "tasks" key; keep it identical to GetObjectData.
            evaluation = info.GetValue("EntityAssessmentTask_tasks", typeof(EntityEvaluation)) as EntityEvaluation;
            completed = info.GetBoolean("EntityAssessmentTask_completed");
            if (evaluation != null)
            {
                evaluation.OnChange += HandleEvaluationChange;
            }
		}

		/// <summary>
		/// Serialization support
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
            // The base writes the guid first, matching the base call in the deserialization
            // constructor.
            base.GetObjectData(original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(EntityAssessmentTask));

            info.AddValue("EntityAssessmentTask_entity", entity);
            info.AddValue("EntityAssessmentTask_tasks", evaluation);
            info.AddValue("EntityAssessmentTask_completed", completed);
		}

		/// <summary>
        /// Constructor
        /// </summary>
        /// <param name="entity"></param>
        public EntityAssessmentTask(AssessableEntity entity)
        {
            // Stored as given, not cloned, so later edits to the caller's entity show up here.
            this.entity = entity;
            // Relays evaluation changes upward as StateChanged for this task.
            evaluation.OnChange += HandleEvaluationChange;
        }

        /// <summary>
        /// Handle when we change
        /// </summary>
        /// <param name="executorId"></param>
        public void HandleEvaluationChange(string executorId)
        {
            // create item changed event
            AssessmentTaskEventArgs args = new AssessmentTaskEventArgs(AssessmentTaskEventType.StateChanged, this);

            // fire it
            fireTaskEvent(executorId, args);
        }

        /// <summary>
        /// Friendly name of the entity
        /// </summary>
        /// <returns></returns>
        public override string GetHeading(IUserDetailsSource userDetailsLookup)
        {
            // The heading depends on the entity type. Types other than PersonInRole and
            // EntireGroup throw.
            if (entity.EntityType == AssessableEntityType.PersonInRole)
            {
                // try and get user details
                UserDetails userDetails = userDetailsLookup.GetUserDetails(entity.Login);
                
                // Falls back to the login when the lookup has no details. userDetailsLookup itself
                // must not be null.
                string personDesc = userDetails != null ? string.Format("{0} {1}", userDetails.FirstName, userDetails.LastName) : entity.Login;
                return string.Format ("Evaluate {0} as {1}", personDesc, entity.Role);
            }
            if (entity.EntityType == AssessableEntityType.EntireGroup)
            {
                return "Evaluate Entire Group";
            }
            throw new NotImplementedException("Heading is not available for entity type " + entity.EntityType);
        }

        /// <summary>
        /// Are we completed or not
        /// </summary>
        public override bool Completed
        {
            get { return completed; }
        }

        /// <summary>
        /// Set our completion flag
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="nowCompleted"></param>
        public override void SetCompleted(string executorId, bool nowCompleted)
        {
            // set flag
            completed = nowCompleted;

            // create item changed event
            AssessmentTaskEventArgs args = new AssessmentTaskEventArgs(AssessmentTaskEventType.CompletionChanged, this);

            // fire it
            fireTaskEvent(executorId, args);
        }

        /// <summary>
        /// Icon nickname - depends on completion and answer
        /// </summary>
        public override string IconNickname
        {
            get
            {
                // The icon depends only on the completion flag, not on whether a competency was
                // entered.
                if (completed)
                {
                    return TaskIconNicknames.AnsweredQuestion;        
                }

                return TaskIconNicknames.UnansweredQuestion;
            }
        }

        /// <summary>
        /// The entity this pertains to
        /// </summary>
        public AssessableEntity Entity
        {
            get { return entity; }
            set { entity = value; }
        }

        /// <summary>
        /// The evaluation details
        /// </summary>
        public EntityEvaluation Evaluation
        {
            get { return evaluation; }
        }

        /// <summary>
        /// Reevaluate our competencies
        /// </summary>
        /// <param name="competencies"></param>
        public override void RefreshCompetencies(SessionCompetencies competencies)
        {
            // add if successful
            if (completed)
            {
                // Only completed tasks publish a competency. Clearing completion removes the
                // entity's entry on the next refresh, while the evaluation itself is kept.
                competencies.SetCompetencyForEntity(entity, evaluation.Competency, evaluation.AssessorNotes);
            }
            else
            {
                competencies.ClearCompetencyForEntity(entity);
            }
        }

    }

}
