using System;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Represent in-session gathered information about one criterion for one entity
    /// </summary>
    [Serializable]
    public class CriterionEvaluation: ISerializable
    {
        // data
        private double timeOfEvent;
        /// <summary>
        /// Both times are seconds on the session timeline. Any negative value means not set; the
        /// constructor starts them at -1.
        /// </summary>
        private double timeOfMatch;
        /// <summary>
        /// Null or empty means unanswered; CriterionEvaluationTask shows either as an unanswered
        /// question.
        /// </summary>
        private string assessorResponse;
        /// <summary>
        /// Only a value above zero yields a score marking on its own. Zero or below needs a label
        /// as well.
        /// </summary>
        private int pointsFromEvaluation;
        private string labelFromEvaluation;
        private CommentType commentTypeFromEvaluation;
        /// <summary>
        /// Trimmed before use, so a whitespace-only comment produces no timeline marking.
        /// </summary>
        private string commentFromEvaluation;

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
		protected CriterionEvaluation(SerializationInfo original_info, StreamingContext context)
		{
            // Every key read below must match the one written in GetObjectData.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(CriterionEvaluation));

            timeOfEvent = info.GetDouble("CriterionEvaluation_timeOfEvent");
            timeOfMatch = info.GetDouble("CriterionEvaluation_timeOfMatch");
            assessorResponse = info.GetString("CriterionEvaluation_assessorResponse");
            pointsFromEvaluation = info.GetInt32("CriterionEvaluation_pointsFromEvaluation");
            labelFromEvaluation = info.GetString("CriterionEvaluation_labelFromEvaluation");
            // Stored as its numeric value. Renumbering or reordering CommentType changes what
            // saved data means.
            commentTypeFromEvaluation = (CommentType)info.GetInt32("CriterionEvaluation_commentTypeFromEvaluation");
            commentFromEvaluation = info.GetString("CriterionEvaluation_commentFromEvaluation");
		}

		/// <summary>
		/// Serialization support
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(CriterionEvaluation));

            info.AddValue("CriterionEvaluation_timeOfEvent", timeOfEvent);
            info.AddValue("CriterionEvaluation_timeOfMatch", timeOfMatch);
            info.AddValue("CriterionEvaluation_assessorResponse", assessorResponse);
            info.AddValue("CriterionEvaluation_pointsFromEvaluation", pointsFromEvaluation);
            info.AddValue("CriterionEvaluation_labelFromEvaluation", labelFromEvaluation);
            // Written as an int to pair with the cast in the deserialization constructor.
            info.AddValue("CriterionEvaluation_commentTypeFromEvaluation", (int)commentTypeFromEvaluation);
            info.AddValue("CriterionEvaluation_commentFromEvaluation", commentFromEvaluation);
		}


        /// <summary>
        /// Default constructor, no answer given
        /// </summary>
        public CriterionEvaluation()
            : this((string)null) { }

        /// <summary>
        /// Constructor - yes/no option
        /// </summary>
        /// <param name="assessorResponse">what did the user say - probably yes or no</param>
        public CriterionEvaluation(string assessorResponse)
            : this(assessorResponse, 0, null) { }

        /// <summary>
        /// Constructor - all options
        /// </summary>
        /// <param name="assessorResponse">what did the user say - probably yes or no</param>
        /// <param name="pointsFromEvaluation">points allocated based on the answer</param>
        /// <param name="labelFromEvaluation">label allocated based on the answer</param>
        public CriterionEvaluation(string assessorResponse, int pointsFromEvaluation, string labelFromEvaluation)
            : this(assessorResponse, pointsFromEvaluation, labelFromEvaluation, CommentType.Neutral, null) { }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="reference"></param>
        public CriterionEvaluation(CriterionEvaluation reference)
            : this(reference.assessorResponse, reference.pointsFromEvaluation, reference.labelFromEvaluation,
                reference.commentTypeFromEvaluation, reference.commentFromEvaluation)
        {
            timeOfEvent = reference.timeOfEvent;
            timeOfMatch = reference.timeOfMatch;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CriterionEvaluation(string assessorResponse, int pointsFromEvaluation, string labelFromEvaluation, CommentType commentTypeFromEvaluation, string commentFromEvaluation)
        {
            this.assessorResponse = assessorResponse;
            this.pointsFromEvaluation = pointsFromEvaluation;
            this.labelFromEvaluation = labelFromEvaluation;
            this.commentTypeFromEvaluation = commentTypeFromEvaluation;
            this.commentFromEvaluation = commentFromEvaluation;
            // -1 marks both times as unset. SetTimeOfEvent and
            // CriterionEvaluationTask.RefreshAutoMarkings test for any negative value.
            timeOfMatch = -1;
            timeOfEvent = -1;

            OnChange = null;
        }

        /// <summary>
        /// User's response to the question
        /// </summary>
        public string AssessorResponse
        {
            get { return assessorResponse; }
        }

        /// <summary>
        /// Set the user's response
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="newAssessorResponse"></param>
        public void SetAssessorResponse(string executorId, string newAssessorResponse)
        {
            // only change if different
            if (assessorResponse != newAssessorResponse)
            {
                // assign new value
                assessorResponse = newAssessorResponse;

                // tell the standard way
                fireChanged(executorId);
            }
        }

        /// <summary>
        /// Points to give based on the response
        /// </summary>
        public int PointsFromEvaluation
        {
            get { return pointsFromEvaluation; }
        }

        /// <summary>
        /// Set points from evaluation
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="newPointsFromEvaluation"></param>
        public void SetPointsFromEvaluation(string executorId, int newPointsFromEvaluation)
        {
            // only change if different
            if (pointsFromEvaluation != newPointsFromEvaluation)
            {
                // assign new value
                pointsFromEvaluation = newPointsFromEvaluation;

                // tell the standard way
                fireChanged(executorId);
            }
        }

        /// <summary>
        /// Text to mark against the learner
        /// </summary>
        public string LabelFromEvaluation
        {
            get { return labelFromEvaluation; }
        }

        /// <summary>
        /// Set the label from the evaluation
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="newLabelFromEvaluation"></param>
        public void SetLabelFromEvaluation(string executorId, string newLabelFromEvaluation)
        {
            // only change if different
            if (labelFromEvaluation != newLabelFromEvaluation)
            {
                // assign new value
                labelFromEvaluation = newLabelFromEvaluation;

                // tell the standard way
                fireChanged(executorId);
            }
        }

        /// <summary>
        /// Comment to mark
        /// </summary>
        public CommentType CommentTypeFromEvaluation
        {
            get { return commentTypeFromEvaluation; }
        }

        /// <summary>
        /// Set the correctness from the evaluation
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="newCommentType"></param>
        public void SetCorrectnessFromEvaluation(string executorId, CommentType newCommentType)
        {
            // only change if different
            if (commentTypeFromEvaluation != newCommentType)
            {
                // assign new value
                commentTypeFromEvaluation = newCommentType;

                // tell the standard way
                fireChanged(executorId);
            }
        }

        /// <summary>
        /// Comment to mark
        /// </summary>
        public string CommentFromEvaluation
        {
            get { return commentFromEvaluation; }
        }

        /// <summary>
        /// Set the comment from the evaluation
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="newCommentFromEvaluation"></param>
        public void SetCommentFromEvaluation(string executorId, string newCommentFromEvaluation)
        {
            // only change if different
            if (commentFromEvaluation != newCommentFromEvaluation)
            {
                // assign new value
                commentFromEvaluation = newCommentFromEvaluation;

                // tell the standard way
                fireChanged(executorId);
            }
        }

        /// <summary>
        /// The time on the timeline at which the event occured that matched the EventCondition for this
        /// criterion.
        /// </summary>
        public double TimeOfMatch
        {
            get { return timeOfMatch; }
        }

        /// <summary>
        /// set the time of match
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="newTimeOfMatch"></param>
        public void SetTimeOfMatch(string executorId, double newTimeOfMatch)
        {
            // only change if different
            if (timeOfMatch != newTimeOfMatch)
            {
                // assign new value
                timeOfMatch = newTimeOfMatch;

                // tell the standard way
                fireChanged(executorId);
            }
        }

        /// <summary>
        /// The time that the event occurred in the scenario that would be accepted as fully satisfying this criterion
        /// </summary>
        public double TimeOfEvent
        {
            get { return timeOfEvent; }
        }

        /// <summary>
        /// set the time of event - will set the time of match as well if match isn't already on
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="newTimeOfEvent"></param>
        public void SetTimeOfEvent(string executorId, double newTimeOfEvent)
        {
            // only change if different
            if (timeOfEvent != newTimeOfEvent)
            {
                // assign new value
                timeOfEvent = newTimeOfEvent;

                // if match time not set
                if (timeOfMatch < 0)
                {
                    // default to event time
                    timeOfMatch = timeOfEvent;
                }

                // tell the standard way
                fireChanged(executorId);
            }
        }

        // fire the event modification event
        private void fireChanged(string executorId)
        {
            if (OnChange != null)
            {
                // Handlers run synchronously inside the setter, after the new value is stored, so
                // they already see the updated state.
                OnChange(executorId);
            }
        }

        /// <summary>
        /// Set the evaluation
        /// </summary>
        /// <param name="response"></param>
        /// <param name="points"></param>
        /// <param name="label"></param>
        /// <param name="comment"></param>
        public void SetEvaluation(string executorId, string response, int points, string label, string comment, double time_of_match)
        {
            // only change if different
            if (assessorResponse != response || pointsFromEvaluation != points || labelFromEvaluation != label || commentFromEvaluation != comment || timeOfMatch != time_of_match)
            {
                // assign new value
                assessorResponse = response;
                // Only the five compared values are replaced; the comment type keeps its old
                // value. One notification covers all of them.
                pointsFromEvaluation = points;
                labelFromEvaluation = label;
                commentFromEvaluation = comment;
                // -1 is accepted here and marks the time as unset again, as ResetEvaluation does.
                timeOfMatch = time_of_match;

                // tell the standard way
                fireChanged(executorId);
            }
        }

        /// <summary>
        /// Support for cloning - no change notify events survive this
        /// </summary>
        /// <returns></returns>
        public CriterionEvaluation Clone()
        {
            // Subscribers must re-attach to the copy, as CriterionEvaluationTask's main
            // constructor does.
            return new CriterionEvaluation(this);
        }
    }
}
