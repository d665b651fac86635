using System;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A task for evaluating based on single criterion for some entity
    /// </summary>
    [Serializable]
    public class CriterionEvaluationTask : AssessmentTaskBase, ITimelineItemAutoGenerator, ISerializable, IDeserializationCallback
    {
        // data
        private AssessableEntity entity;
        private AssessmentCriterion criterion;
        private bool completed;
        private CriterionEvaluation evaluation = new CriterionEvaluation();
		
		/// <summary>
		/// Deserialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected CriterionEvaluationTask(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
		{
            // Every key read below must match the one written in GetObjectData.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(CriterionEvaluationTask));

            entity = (AssessableEntity)info.GetValue("CriterionEvaluationTask_entity", typeof(AssessableEntity));
            criterion = info.GetValue("CriterionEvaluationTask_criterion", typeof(AssessmentCriterion)) as AssessmentCriterion;
            // The change handler is not attached here; OnDeserialization does it.
            evaluation = info.GetValue("CriterionEvaluationTask_evaluation", typeof(CriterionEvaluation)) as CriterionEvaluation;
            completed = info.GetBoolean("CriterionEvaluationTask_completed");
		}

		/// <summary>
		/// Serialization support
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
            // The base writes the guid under its own type first. The deserialization constructor
            // likewise calls the base first, so both sides stay in step.
            base.GetObjectData(original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(CriterionEvaluationTask));

            info.AddValue("CriterionEvaluationTask_entity", entity);
            info.AddValue("CriterionEvaluationTask_criterion", criterion);
            info.AddValue("CriterionEvaluationTask_evaluation", evaluation);
            info.AddValue("CriterionEvaluationTask_completed", completed);
		}

		/// <summary>
		/// Support for deserialization, allowing us to hook up lost interconnections etc.
		/// </summary>
		/// <param name="sender"></param>
		public void OnDeserialization(object sender)
        {
		    // Restores the link the main constructor sets up. Without it, answer edits after
		    // loading would raise no StateChanged event.
		    evaluation.OnChange += handleEvaluationChange;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="criterion"></param>
        public CriterionEvaluationTask(AssessableEntity entity, AssessmentCriterion criterion)
            : this(entity, criterion, null, false) { }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="reference"></param>
        public CriterionEvaluationTask(CriterionEvaluationTask reference)
            : this(reference.entity, reference.criterion, reference.evaluation, reference.completed)
        {
            // The main constructor left this copy with a new guid from the field initializer.
            // Taking the reference's guid keeps the copy matched to the same job lookups and
            // timeline markings.
            guid = reference.guid;
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="criterion"></param>
        /// <param name="evaluation"></param>
        /// <param name="completed"></param>
        public CriterionEvaluationTask(AssessableEntity entity, AssessmentCriterion criterion, CriterionEvaluation evaluation, bool completed)
        {
            // Entity and criterion are cloned, so later edits to the caller's objects do not reach
            // this task. A null entity or criterion throws here.
            this.entity = entity.Clone();
            this.criterion = (AssessmentCriterion) criterion.Clone();
            // Null gives a blank, unanswered evaluation. Otherwise a copy is taken, so this task
            // never shares the caller's evaluation or its subscribers.
            this.evaluation = evaluation != null ? evaluation.Clone() : new CriterionEvaluation();
            // Every evaluation change is re-raised as StateChanged for this task.
            this.evaluation.OnChange += handleEvaluationChange;
            this.completed = completed;
        }

        // handle evaluation changes - report up chain
        private void handleEvaluationChange(string executorId)
        {
            // create item changed event
            AssessmentTaskEventArgs args = new AssessmentTaskEventArgs(AssessmentTaskEventType.StateChanged, this);

            // fire it
            fireTaskEvent(executorId, args);
        }
        #region AssessmentTaskBase methods

        /// <summary>
        /// Are we completed or not
        /// </summary>
        public override bool Completed
        {
            get { return completed; }
        }

        /// <summary>
        /// Friendly name of the entity
        /// </summary>
        /// <returns></returns>
        public override string GetHeading(IUserDetailsSource userDetailsLookup)
        {
            // The criterion description serves as both heading and timeline name.
            return criterion.Description;
        }

        /// <summary>
        /// Icon nickname - depends on completion and answer
        /// </summary>
        public override string IconNickname
        {
            get
            {
                // Unfinished tasks and blank answers show as unanswered. Any other answer, yes, no
                // or anything else, shows as answered.
                if (!completed || evaluation.AssessorResponse == null || evaluation.AssessorResponse == "")
                {
                    return TaskIconNicknames.UnansweredQuestion;
                }
                    if (evaluation.AssessorResponse.ToLower() == "yes")
                {
                    return TaskIconNicknames.AnsweredQuestion;
                }
                    if (evaluation.AssessorResponse.ToLower() == "no")
                {
                    return TaskIconNicknames.AnsweredQuestion;
                }
                
                return TaskIconNicknames.AnsweredQuestion;
            }
        }

        #endregion

        /// <summary>
        /// The entity this pertains to
        /// </summary>
        public AssessableEntity Entity
        {
            // The setter stores the given object as is, unlike the constructor, which clones it.
            get { return entity; }
            set { entity = value; }
        }

        /// <summary>
        /// The criterion this pertains to
        /// </summary>
        public AssessmentCriterion Criterion
        {
            // Stored as given, not cloned.
            get { return criterion; }
            set { criterion = value; }
        }

        /// <summary>
        /// get the evaluation details
        /// </summary>
        public CriterionEvaluation Evaluation
        {
            get { return evaluation; }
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
        /// Ask for our subtasks to be informed that the session history has changed
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="history"></param>
        /// <param name="markings"></param>
        public override void RefreshAutoMarkings(string executorId, SessionHistory history, SessionMarkings markings)
        {
            // first get our event's track reference
            // this will all depend on whether the event is about a person, or about everyone
            TrackReference trackReference = TrackReference.GLOBAL_TRACK;
            // A person in a role gets their own track keyed by login. Every other entity type
            // marks the global track.
            if (entity.EntityType == AssessableEntityType.PersonInRole)
            {
                trackReference = new TrackReference(ScenarioEventZone.Person, entity.Login);
            }

            // now find all the auto generated items by this guy for that track
            ITimelineItem[] autoGeneratedItems = markings.GetAllItemsAutoGeneratedBy(guid, trackReference);

            // compute our time
            double desiredItemTime = evaluation.TimeOfMatch;

            // no time of match set yet
            if (desiredItemTime < 0)
            {
                // default to the last item on the timeline, using the specified spacing
                desiredItemTime = history.GetTimeOfLastItem(false) + history.RecommendedSpaceAfterLastEvent;
            }

            // deal with score item
            int desiredPoints = evaluation.PointsFromEvaluation;
            string desiredLabel = evaluation.LabelFromEvaluation;
            // Points alone need to be above zero, but a label is enough by itself. For example, 0
            // points with the label "Late" still gets a score marking.
            bool desiredPointsExist = desiredPoints > 0;
            bool desiredLabelExists = !string.IsNullOrEmpty(desiredLabel);
            bool needsScoreItem = desiredPointsExist || desiredLabelExists;

            // find the item for this generator within the list of items it has in each track
            SessionMarkingScore scoreItem = findScoreItemWithin(autoGeneratedItems);
            // desiredItemTime is either TimeOfMatch or, while that is unset, the last history item
            // plus the recommended spacing. For example, a last item at 120 s with spacing 5 gives
            // 125. Doubles are compared exactly, so any time difference at all triggers a rewrite.
            bool scoreRequiresChanging = scoreItem == null || scoreItem.TimeInSeconds != desiredItemTime || scoreItem.Points != desiredPoints || scoreItem.Label != desiredLabel;
            if (needsScoreItem)
            {
                if (scoreRequiresChanging)
                {
                    // make a new marking
                    SessionMarkingScore newScoreItem = scoreItem != null ? scoreItem.CloneSpecific() : new SessionMarkingScore();

                    // suspend notifies till we finish
                    newScoreItem.BeginUpdate();

                    newScoreItem.Points = desiredPoints;
                    newScoreItem.Label = desiredLabel;
                    // The maximum comes from the criterion, so it is refreshed on every rewrite.
                    newScoreItem.MaxPoints = criterion.PointsAvailable;

                    newScoreItem.Track = trackReference;
                    // Tagging the marking with this task's guid is what lets
                    // GetAllItemsAutoGeneratedBy find it on the next refresh. Without the tag,
                    // each refresh would add another marking.
                    newScoreItem.AutoGeneratedBy = guid;

                    // try and get this question's answer in there ok
                    newScoreItem.TimeInSeconds = findVacantTimeSlotForItem(executorId, markings, newScoreItem, trackReference, desiredItemTime);

                    // do we need to mod or add it?
                    if (scoreItem == null)
                    {
                        markings.AddItem(executorId, newScoreItem, true);
                    }
                    else
                    {
                        markings.ModifyItem(executorId, newScoreItem, true);
                    }

                    // resume notification
                    newScoreItem.EndUpdate();
                }
            }
            else
            {
                // if we have an unnecessary item get rid of it
                if (scoreItem != null)
                {
                    // Clearing both points and label removes the existing score marking.
                    markings.RemoveItem(executorId, scoreItem);
                }
            }

            // deal with comment item
            string desiredComment = evaluation.CommentFromEvaluation;

            // strip spaces
            if (desiredComment != null)
            {
                // Whitespace-only comments count as no comment.
                desiredComment = desiredComment.Trim();
            }

            bool needsCommentItem = desiredComment != null && desiredComment != "";

            // find the item for this generator within the list of items it has in each track
            SessionMarkingComment commentItem = findCommentItemWithin(autoGeneratedItems);
            // Compared after trimming, so the stored marking matches only the trimmed text.
            bool commentRequiresChanging = commentItem == null || commentItem.TimeInSeconds != desiredItemTime || commentItem.Comment != desiredComment;
            if (needsCommentItem)
            {
                if (commentRequiresChanging)
                {
                    // make a new marking
                    SessionMarkingComment newCommentItem = commentItem != null ? commentItem.CloneSpecific() : new SessionMarkingComment();

                    // suspend notifies till we finish
                    newCommentItem.BeginUpdate();

                    newCommentItem.CommentType = CommentType.Neutral;
                    newCommentItem.Comment = desiredComment;

                    newCommentItem.Track = trackReference;
                    // Same guid tag as the score marking, so both are found together on the next
                    // refresh.
                    newCommentItem.AutoGeneratedBy = guid;

                    // try and get this question's answer in there ok
                    newCommentItem.TimeInSeconds = findVacantTimeSlotForItem(executorId, markings, newCommentItem, trackReference, desiredItemTime);

                    // do we need to mod or add it?
                    if (commentItem == null)
                    {
                        markings.AddItem(executorId, newCommentItem, true);
                    }
                    else
                    {
                        markings.ModifyItem(executorId, newCommentItem, true);
                    }

                    // resume notification
                    newCommentItem.EndUpdate();
                }
            }
            else
            {
                // if we have an unnecessary item get rid of it
                if (commentItem != null)
                {
                    // An emptied comment removes the existing comment marking.
                    markings.RemoveItem(executorId, commentItem);
                }
            }
        }

        /// <summary>
        /// Find a vacant time slot on or after the given one, especially in case we need to move it,
        /// using decent item separation on success
        /// </summary>
        /// <param name="markings"></param>
        /// <param name="item"></param>
        /// <param name="track"></param>
        /// <param name="preferred_time"></param>
        /// <returns></returns>
        private static double findVacantTimeSlotForItem(string executorId, SessionMarkings markings, ITimelineItem item, TrackReference track, double preferred_time)
        {
            // set the time
            double chosenTime = preferred_time;

            // ensure time is legal
            string whyIllegal;
            // Steps in whole seconds until the markings accept the slot, so the result is the
            // preferred time plus a whole number of seconds. For example, a preferred 30.5 that is
            // taken tries 31.5, then 32.5. A slot at or past the end then stretches the timeline:
            // a chosen time of 300 with a duration of 300 sets the duration to 310.
            while (!markings.IsItemMoveLegal(item, track, chosenTime, out whyIllegal))
            {
                // move over a second, maybe we're too close to another item
                chosenTime++;
            }

            // ensure item is not on end of timeline
            if (chosenTime >= markings.Duration)
            {
                // set the duration as appropriate
                markings.SetDuration(executorId, chosenTime + 10);
            }

            // return chosen time
            return chosenTime;
        }

        /// <summary>
        /// Find the score item in the items list
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private static SessionMarkingScore findScoreItemWithin(ITimelineItem[] items)
        {
            if (items != null)
            {
                // Only the first score marking is used; any others from this generator on the
                // track are left alone.
                foreach (ITimelineItem item in items)
                {
                    if (item is SessionMarkingScore)
                    {
                        return item as SessionMarkingScore;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Find the comment item in the items list
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private static SessionMarkingComment findCommentItemWithin(ITimelineItem[] items)
        {
            if (items != null)
            {
                // Only the first comment marking is used; any others are left alone.
                foreach (ITimelineItem item in items)
                {
                    if (item is SessionMarkingComment)
                    {
                        return item as SessionMarkingComment;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// We support move
        /// </summary>
        public override bool SupportsAutoGenMoving
        {
            get { return true; }
        }

        /// <summary>
        /// we support move to a specific time - they are rather irrelevant though because of tracks
        /// </summary>
        /// <param name="track"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public override bool IsAutoGenMoveAllowed(TrackReference track, double time)
        {
            // Any track and time is accepted; HandleUserRequestsAutoGenItemMove uses only the
            // time.
            return true;
        }

        /// <summary>
        /// Where are we (always not relevant?)
        /// </summary>
        public override TrackReference CurrentAutoGenTrack
        {
            get { return TrackReference.UNKNOWN_TRACK; }
        }

        /// <summary>
        /// Where are we?
        /// </summary>
        public override double CurrentAutoGenTimeInSeconds
        {
            // Stays at -1 until a match time is set.
            get { return evaluation.TimeOfMatch; }
        }

        /// <summary>
        /// handle a user's request for a move
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="track"></param>
        /// <param name="time"></param>
        public override void HandleUserRequestsAutoGenItemMove(string executorId, TrackReference track, double time)
        {
            // only time changes have meaning in this context
            evaluation.SetTimeOfMatch(executorId, time);

            // we don't acknowledge track changes
            // we don't acknowledge time-too-large item collapsing
        }

        /// <summary>
        /// reset our question
        /// </summary>
        public void ResetEvaluation()
        {
            // Clears answer, points, label, comment and match time in one change event, leaving
            // the comment type as it was. SetCompleted then fires a second event,
            // CompletionChanged. Both are attributed to the fixed executor id "Assessment Wizard".
            Evaluation.SetEvaluation("Assessment Wizard", null, 0, null, null, -1);
            SetCompleted("Assessment Wizard", false);
        }

        #region Task handling

        /// <summary>
        /// override to ensure event handlers are bound
        /// </summary>
        /// <returns></returns>
        public override IAssessmentTask Clone()
        {
            // The copy constructor keeps the guid and binds the new evaluation's handler.
            // Subscribers to OnTaskEvents are not carried over to the copy.
            return new CriterionEvaluationTask(this);
        }
        #endregion
    }
}
