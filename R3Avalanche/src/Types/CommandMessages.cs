/*
 * Undoable commands that apply one edit to an evaluation task, assessment, assessment guide
 * criterion, scenario details, player settings or timeline item. A command holds its target plus a
 * before and an after value; Execute writes the after value and Undo the before value, passing
 * executorId to setters that take one. The Set and Reset commands read the before value from the
 * live target in their constructor, so they must be built before the edit is applied. The
 * criterion, scenario details, core details and global settings Modify commands take the before
 * state as an argument and read the after state from the live target, so they are built after the
 * edit.
 */
using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Sets all five evaluation fields with one SetEvaluation call, where the other criterion
    /// commands each change a single field through its own setter. Undo writes back exactly the
    /// values captured at construction, so any change made to the evaluation after construction is
    /// overwritten by Undo.
    /// </summary>
    public class CriterionSetEvaluationCommand : IUndoableAvCommand
    {
        /// <summary>
        /// Protected so the reset subclass can also set the task's completion alongside the
        /// evaluation.
        /// </summary>
        protected CriterionEvaluationTask myTask;

        string preAssessorResponse;
        int prePoints;
        string preLabel;
        string preComment;
        double preTimeOfMatch;

        string postAssessorResponse;
        int postPoints;
        string postLabel;
        string postComment;
        double postTimeOfMatch;



	    public CriterionSetEvaluationCommand(CriterionEvaluationTask myTask, string postAssessorResponse, int postPoints, string postLabel, string postComment, double postTimeOfMatch)
        {
            this.myTask = myTask;

            // Snapshot of every field SetEvaluation takes, read before any change so Undo can pass
            // them back in the same argument order.
            preAssessorResponse = myTask.Evaluation.AssessorResponse;
            prePoints = myTask.Evaluation.PointsFromEvaluation;
            preLabel = myTask.Evaluation.LabelFromEvaluation;
            preComment = myTask.Evaluation.CommentFromEvaluation;
            preTimeOfMatch = myTask.Evaluation.TimeOfMatch;

            this.postAssessorResponse = postAssessorResponse;
            this.postPoints = postPoints;           // NOTE!! points no longer used, but not removing from commands/logging for now... it wouldn't hurt
            this.postLabel = postLabel;
            this.postComment = postComment;
            this.postTimeOfMatch = postTimeOfMatch;        // Will only matter on logged players, used to highlight on the timeline if need be
        }


	    #region IUndoableAvCommand Members

        /// <summary>
        /// Virtual so the reset subclass can run this write and then change completion.
        /// </summary>
        public virtual void Execute(string executorId)
        {
            myTask.Evaluation.SetEvaluation(executorId, postAssessorResponse, postPoints, postLabel, postComment, postTimeOfMatch);
        }

        public virtual void Undo(string executorId)
        {
            myTask.Evaluation.SetEvaluation(executorId, preAssessorResponse, prePoints, preLabel, preComment, preTimeOfMatch);
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion
    }





    /// <summary>
    /// Clears the evaluation and marks the task incomplete, and Undo brings back both the old
    /// evaluation and the old completion flag.
    /// </summary>
    public class CriterionResetEvaluationCommand : CriterionSetEvaluationCommand
    {
        bool preCompleted;


	    /// <summary>
	    /// The base receives null response, label and comment, zero points and a time of -1 as the
	    /// after state, and still records the current evaluation for Undo; the completion flag is
	    /// read here, after the base constructor has run.
	    /// </summary>
	    public CriterionResetEvaluationCommand(CriterionEvaluationTask myTask)
            : base(myTask, null, 0, null, null, -1)
        {
            preCompleted = myTask.Completed;
        }





	    #region IAvCommand Members

        public override void Execute(string executorId)
        {
            // Evaluation first, then completion; Undo keeps the same order, restoring the
            // evaluation before the flag.
            base.Execute(executorId);
            myTask.SetCompleted(executorId, false);
        }

        public override void Undo(string executorId)
        {
            base.Undo(executorId);
            myTask.SetCompleted(executorId, preCompleted);
        }
        #endregion
    }





    /// <summary>
    /// Changes only the comment; the response, points, label and times are never touched by Execute
    /// or Undo.
    /// </summary>
    public class CriterionSetCommentCommand : IUndoableAvCommand
    {
        CriterionEvaluationTask myTask;
        string preComment;
        string postComment;


	    public CriterionSetCommentCommand(CriterionEvaluationTask myTask, string postComment)
        {
            this.myTask = myTask;

            preComment = myTask.Evaluation.CommentFromEvaluation;
            this.postComment = postComment;
        }



	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            myTask.Evaluation.SetCommentFromEvaluation(executorId, postComment);
        }

        public void Undo(string executorId)
        {
            myTask.Evaluation.SetCommentFromEvaluation(executorId, preComment);
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem" ; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion
    }




    /// <summary>
    /// Changes only the evaluation's points through SetPointsFromEvaluation, with the earlier value
    /// read at construction as the undo value.
    /// </summary>
    public class CriterionSetPointsCommand : IUndoableAvCommand
    {
        CriterionEvaluationTask myTask;
        int prePoints;
        int postPoints;

	    public CriterionSetPointsCommand(CriterionEvaluationTask myTask, int postPoints)
        {
            this.myTask = myTask;

            prePoints = myTask.Evaluation.PointsFromEvaluation;
            this.postPoints = postPoints;
        }

	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            myTask.Evaluation.SetPointsFromEvaluation(executorId, postPoints);
        }

        public void Undo(string executorId)
        {
            myTask.Evaluation.SetPointsFromEvaluation(executorId, prePoints);
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion

    }


    /// <summary>
    /// Changes only the evaluation's label; a null postLabel is passed to the setter unchanged.
    /// </summary>
    public class CriterionSetLabelCommand : IUndoableAvCommand
    {
        CriterionEvaluationTask myTask;
        string preLabel;
        string postLabel;

	    public CriterionSetLabelCommand(CriterionEvaluationTask myTask, string postLabel)
        {
            this.myTask = myTask;

            preLabel = myTask.Evaluation.LabelFromEvaluation;
            this.postLabel = postLabel;
        }

	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            myTask.Evaluation.SetLabelFromEvaluation(executorId, postLabel);
        }

        public void Undo(string executorId)
        {
            myTask.Evaluation.SetLabelFromEvaluation(executorId, preLabel);
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion

    }

    /// <summary>
    /// Changes only the evaluation's time of match, held as a double exactly as read, so Undo
    /// restores even a value such as the -1 a reset writes.
    /// </summary>
    public class CriterionSetTimeOfMatchCommand : IUndoableAvCommand
    {
        CriterionEvaluationTask myTask;
        double preTime;
        double postTime;

	    public CriterionSetTimeOfMatchCommand(CriterionEvaluationTask myTask, double postTime)
        {
            this.myTask = myTask;

            preTime = myTask.Evaluation.TimeOfMatch;
            this.postTime = postTime;
        }

	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            myTask.Evaluation.SetTimeOfMatch(executorId, postTime);
        }

        public void Undo(string executorId)
        {
            myTask.Evaluation.SetTimeOfMatch(executorId, preTime);
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion

    }









    /// <summary>
    /// Same shape as the time-of-match command but reads and writes TimeOfEvent instead.
    /// </summary>
    public class CriterionSetTimeOfEventCommand : IUndoableAvCommand
    {
        CriterionEvaluationTask myTask;
        double preTime;
        double postTime;

	    public CriterionSetTimeOfEventCommand(CriterionEvaluationTask myTask, double postTime)
        {
            this.myTask = myTask;

            preTime = myTask.Evaluation.TimeOfEvent;
            this.postTime = postTime;
        }

	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            myTask.Evaluation.SetTimeOfEvent(executorId, postTime);
        }

        public void Undo(string executorId)
        {
            myTask.Evaluation.SetTimeOfEvent(executorId, preTime);
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion

    }








    /// <summary>
    /// Changes only the task's completion flag; unlike the reset command it leaves the evaluation
    /// as it is.
    /// </summary>
    public class CriterionSetCompletedCommand : IUndoableAvCommand
    {
        CriterionEvaluationTask myTask;
        bool preCompleted;
        bool postCompleted;

	    public CriterionSetCompletedCommand(CriterionEvaluationTask myTask, bool postCompleted)
        {
            this.myTask = myTask;

            preCompleted = myTask.Completed;
            this.postCompleted = postCompleted;
        }


	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            myTask.SetCompleted(executorId, postCompleted);
        }

        public void Undo(string executorId)
        {
            myTask.SetCompleted(executorId, preCompleted);
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion
    }














    /// <summary>
    /// Changes the assessment evaluation's competency; Execute and Undo are virtual and the task is
    /// protected so the reset subclass can add a completion change.
    /// </summary>
    public class AssessmentSetCompetencyCommand : IUndoableAvCommand
    {
        protected EntityAssessmentTask myTask;
        string preCompetency;
        string postCompetency;


	    public AssessmentSetCompetencyCommand(EntityAssessmentTask myTask, string postCompetency)
        {
            this.myTask = myTask;

            preCompetency = myTask.Evaluation.Competency;
            this.postCompetency = postCompetency;
        }





	    #region IAvCommand Members

        public virtual void Execute(string executorId)
        {
            myTask.Evaluation.SetCompetency(executorId, postCompetency);
        }

        public virtual void Undo(string executorId)
        {
            myTask.Evaluation.SetCompetency(executorId, preCompetency);
        }
        #endregion





	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion

    }





    /// <summary>
    /// Passes null as the new competency, then on Execute also marks the task incomplete; Undo
    /// restores the old competency and then the completion flag read at construction.
    /// </summary>
    public class AssessmentResetCompentencyCommand : AssessmentSetCompetencyCommand
    {
        bool preCompleted;

	    public AssessmentResetCompentencyCommand(EntityAssessmentTask myTask)
            : base(myTask, null)
        {
            // Read after the base constructor has already recorded the competency, so both come
            // from the same task state.
            preCompleted = myTask.Completed;
        }





	    #region IAvCommand Members

        public override void Execute(string executorId)
        {
            base.Execute(executorId);
            myTask.SetCompleted(executorId, false);
        }

        public override void Undo(string executorId)
        {
            base.Undo(executorId);
            myTask.SetCompleted(executorId, preCompleted);
        }
        #endregion
    }





    /// <summary>
    /// Changes only the evaluation's assessor notes through SetAssessorNotes, leaving competency
    /// and completion alone.
    /// </summary>
    public class AssessmentSetNotesCommand : IUndoableAvCommand
    {
        EntityAssessmentTask myTask;
        string preNotes;
        string postNotes;


	    public AssessmentSetNotesCommand(EntityAssessmentTask myTask, string postNotes)
        {
            this.myTask = myTask;

            preNotes = myTask.Evaluation.AssessorNotes;
            this.postNotes = postNotes;
        }


	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            myTask.Evaluation.SetAssessorNotes(executorId, postNotes);
        }

        public void Undo(string executorId)
        {
            myTask.Evaluation.SetAssessorNotes(executorId, preNotes);
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion
    }



    /// <summary>
    /// Changes only the assessment task's completion flag through SetCompleted; the assessment
    /// reset command clears the competency as well.
    /// </summary>
    public class AssessmentSetCompletedCommand : IUndoableAvCommand
    {
        EntityAssessmentTask myTask;
        bool preCompleted;
        bool postCompleted;

	    public AssessmentSetCompletedCommand(EntityAssessmentTask myTask, bool postCompleted)
        {
            this.myTask = myTask;

            preCompleted = myTask.Completed;
            this.postCompleted = postCompleted;
        }


	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            myTask.SetCompleted(executorId, postCompleted);
        }

        public void Undo(string executorId)
        {
            myTask.SetCompleted(executorId, preCompleted);
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion
    }



    /// <summary>
    /// Works on a SessionAssessment rather than a task and sets IsAssessmentFinalised by direct
    /// property assignment rather than through a task method.
    /// </summary>
    public class AssessmentSetFinalizedCommand : IUndoableAvCommand
    {
        SessionAssessment myAssessment;
        bool preFinalized;
        bool postFinalized;

	    public AssessmentSetFinalizedCommand(SessionAssessment assessment, bool postFinalized)
        {
            myAssessment = assessment;

            preFinalized = myAssessment.IsAssessmentFinalised;
            this.postFinalized = postFinalized;
        }


	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            myAssessment.IsAssessmentFinalised = postFinalized;
        }

        public void Undo(string executorId)
        {
            myAssessment.IsAssessmentFinalised = preFinalized;
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion

    }






    /// <summary>
    /// Rewrites a criterion's fields in place. The criterion is tracked by its index within its
    /// entity, not by reference. Build it after the edit: the current criterion gives the redo
    /// state and preEditCriterion the undo state.
    /// </summary>
    [Serializable]
    public class CriterionModifyCommand : IUndoableAvCommand
    {
        private AssessmentGuide assessGuide;
        private AssessableEntity entity;
        /// <summary>
        /// An index, not a reference: Execute fetches whatever criterion occupies this slot at the
        /// time it runs.
        /// </summary>
        private int criterionIndex;

        /// <summary>
        /// Set by Execute and cleared by Undo; Undo writes through it without a new lookup, so each
        /// Undo needs a preceding Execute.
        /// </summary>
        private AssessmentCriterion targetCriterion;
        /// <summary>
        /// Clone of preEditCriterion; only its five edited fields are read back on Undo, and any
        /// other field of the live criterion is left alone.
        /// </summary>
        private AssessmentCriterion revertCriterion;

        /// <summary>
        /// Redo values, read from the live criterion in the constructor and written again on every
        /// Execute.
        /// </summary>
        private string description;
        private string internalRef;
        private Guid scenarioEventId;
        private TimeCriterion expectedTimeRange;
        private CriterionResponsesGuide responsesGuide;



        /// <summary>
        /// Resolves the criterion to its index once, here, and stores only the index.
        /// </summary>
        public CriterionModifyCommand(AssessmentGuide assessGuide, AssessableEntity entity, AssessmentCriterion criterion, AssessmentCriterion preEditCriterion)
            : this(assessGuide, entity, assessGuide.GetIndexOfAssessCriterionWithinEntity(entity, criterion), preEditCriterion)
        {

        }

        /// <summary>
        /// preEditCriterion must be non-null because it is cloned here; the edited values come from
        /// the guide's lookup, not from any argument.
        /// </summary>
        public CriterionModifyCommand(AssessmentGuide assessGuide, AssessableEntity entity, int criterionIndex, AssessmentCriterion preEditCriterion)
        {
            this.assessGuide = assessGuide; this.entity = entity;
            this.criterionIndex = criterionIndex;

            AssessmentCriterion sourceCriterion = assessGuide.GetAssessCriterionByEntityAndIndex(entity, criterionIndex);
            // This clone keeps the state from before the edit for Undo.
            revertCriterion = (AssessmentCriterion)preEditCriterion.Clone();

            description = sourceCriterion.Description;
            internalRef = sourceCriterion.InternalRef;
            responsesGuide = sourceCriterion.ResponsesGuide;
            expectedTimeRange = sourceCriterion.ExpectedTimeRange;
            scenarioEventId = sourceCriterion.ScenarioEventId;
        }


        public void Execute(string executorId)
        {
            // Looking the criterion up again on every Execute means a redo writes to the current
            // occupant of criterionIndex, which may be a different instance than on the first run.
            targetCriterion = assessGuide.GetAssessCriterionByEntityAndIndex(entity, criterionIndex);
            targetCriterion.Description = description;
            targetCriterion.InternalRef = internalRef;
            targetCriterion.ExpectedTimeRange = expectedTimeRange;
            targetCriterion.ScenarioEventId = scenarioEventId;
            targetCriterion.ResponsesGuide = responsesGuide;
            // Notified only after all five fields are written, so listeners see the complete edit
            // at once.
            assessGuide.NotifyCriterionModified(targetCriterion);
        }

        public void Undo(string executorId)
        {
            targetCriterion.Description = revertCriterion.Description;
            targetCriterion.InternalRef = revertCriterion.InternalRef;
            targetCriterion.ResponsesGuide = revertCriterion.ResponsesGuide;
            targetCriterion.ExpectedTimeRange = revertCriterion.ExpectedTimeRange;
            targetCriterion.ScenarioEventId = revertCriterion.ScenarioEventId;

            assessGuide.NotifyCriterionModified(targetCriterion);
            // Cleared after each Undo, so ToString shows no criterion and the next Undo requires
            // another Execute first.
            targetCriterion = null;
        }






	    /// <summary>
	    /// A null targetCriterion, before Execute or after Undo, is formatted as empty text by
	    /// string.Format.
	    /// </summary>
	    public override string ToString()
        {
            return string.Format("Modify Criteria: {0} description to {1}", targetCriterion, description);
        }





	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem modifying the assessment criterion"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion

    }





    /// <summary>
    /// Removes a criterion by its index within an entity and keeps the removed instance so Undo can
    /// give the very same object back to the guide at that index.
    /// </summary>
    [Serializable]
    public class CriterionDeleteCommand : IUndoableAvCommand
    {
        private AssessmentGuide assessGuide;
        private int criterionIndex;
        private AssessableEntity entity;
        /// <summary>
        /// Whatever RemoveAssessCriterionFromEntity returns on Execute; Undo depends on Execute
        /// having run first, since nothing else sets it.
        /// </summary>
        private AssessmentCriterion deletedCriterion;


        /// <summary>
        /// Resolves the criterion to its index at construction; Execute removes by that index,
        /// whatever criterion sits there then.
        /// </summary>
        public CriterionDeleteCommand(AssessmentGuide assessGuide, AssessableEntity entity, AssessmentCriterion criterion)
            : this(assessGuide, entity, assessGuide.GetIndexOfAssessCriterionWithinEntity(entity, criterion))
        {

        }

        public CriterionDeleteCommand(AssessmentGuide assessGuide, AssessableEntity entity, int criterionIndex)
        {
            this.assessGuide = assessGuide; this.entity = entity;
            this.criterionIndex = criterionIndex;
        }

        public void Execute(string executorId)
        {
            // Each Execute overwrites deletedCriterion with the criterion the guide returns for
            // this run.
            deletedCriterion = assessGuide.RemoveAssessCriterionFromEntity(entity, criterionIndex);
        }

        public void Undo(string executorId)
        {
            // The index stored at construction is used again: a criterion deleted from index 1 is
            // handed back with index 1.
            assessGuide.AddAssessCriterionToEntity(entity, deletedCriterion, criterionIndex);
        }







	    public override string ToString()
        {
            return string.Format("Delete {0} Criteria: {1}", entity, criterionIndex);
        }





	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem deleting the assessment criterion"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion

    }




    /// <summary>
    /// Adds a criterion to an entity; Undo removes that same instance rather than whatever sits at
    /// an index.
    /// </summary>
    [Serializable]
    public class CriterionAddCommand : IUndoableAvCommand
    {
        private AssessmentGuide assessGuide;
        private AssessableEntity entity;
        private Guid scenarioEventId;

        /// <summary>
        /// Handed to AddAssessCriterionToEntity unchanged; -1 when the caller gave no preferred
        /// index.
        /// </summary>
        private int indexToAdd;
        private AssessmentCriterion criterionToAdd;



	    /// <summary>
	    /// Shorthand for a new criterion using Guid.Empty as its scenario event id.
	    /// </summary>
	    public CriterionAddCommand(AssessmentGuide assessGuide, AssessableEntity entity)
            : this(assessGuide, entity, Guid.Empty)
        {

        }





	    /// <summary>
	    /// The new criterion is built here, not in Execute, so each Execute, including a redo, adds
	    /// this same object at indexToAdd.
	    /// </summary>
	    public CriterionAddCommand(AssessmentGuide assessGuide, AssessableEntity entity, Guid scenarioEventId)
        {
            this.assessGuide = assessGuide; this.entity = entity;
            this.scenarioEventId = scenarioEventId;
            indexToAdd = -1;
            criterionToAdd = new AssessmentCriterion(scenarioEventId);
        }




	    /// <summary>
	    /// Adds a caller-supplied criterion at preferredIndex; criterion must be non-null since its
	    /// ScenarioEventId is read here.
	    /// </summary>
	    public CriterionAddCommand(AssessmentGuide assessGuide, AssessableEntity entity, AssessmentCriterion criterion, int preferredIndex)
        {
            this.assessGuide = assessGuide; this.entity = entity;
            this.scenarioEventId = criterion.ScenarioEventId;
            this.indexToAdd = preferredIndex;
            this.criterionToAdd = criterion;
        }




	    public void Execute(string executorId)
        {
            assessGuide.AddAssessCriterionToEntity(entity, criterionToAdd, indexToAdd);
        }





	    public void Undo(string executorId)
        {
            // Removes by the criterion object through the overload that takes a criterion, unlike
            // the delete command, which removes by index.
            assessGuide.RemoveAssessCriterionFromEntity(entity, criterionToAdd);
        }





	    public override string ToString()
        {
            return string.Format("Add Criteria: {0}", criterionToAdd == null ? "Awaits execution" : "Added " + criterionToAdd);
        }





	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem adding the new assessment criterion"; }   // Display does not currently exist, for a list of messages that can be tested against.
        }

        #endregion
    }








    /// <summary>
    /// Execute and Undo copy the stored snapshots into the live details with CopyDetailsFrom
    /// instead of replacing it, so every holder of the details object sees the change.
    /// </summary>
    public class ScenarioModifyDetailsCommand : IUndoableAvCommand
    {
        /// <summary>
        /// details is the live object edited by Execute and Undo; preDetails and postDetails are
        /// this command's own copies.
        /// </summary>
        ScenarioDetails details;

        ScenarioDetails preDetails;
        ScenarioDetails postDetails;

	    public ScenarioModifyDetailsCommand(ScenarioDetails details, ScenarioDetails preDetails)
        {
            this.details = details;

            this.preDetails = new ScenarioDetails(preDetails);
            this.postDetails = new ScenarioDetails(details);
        }





	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            details.CopyDetailsFrom(postDetails);
        }

        public void Undo(string executorId)
        {
            details.CopyDetailsFrom(preDetails);
        }

        #endregion





	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem.";  }
        }

        #endregion

    }






    /// <summary>
    /// Like the full-details command but limited to what CopyCoreDetailsFrom copies: the snapshots
    /// start as empty ScenarioDetails and receive only the core part, and Execute and Undo touch
    /// only that part of the live details.
    /// </summary>
    public class ScenarioModifyCoreDetailsCommand : IUndoableAvCommand
    {
        ScenarioDetails details;

        ScenarioDetails preDetails;
        ScenarioDetails postDetails;




	    /// <summary>
	    /// preDetails is read only through CopyCoreDetailsFrom, so only its core part matters to
	    /// this command.
	    /// </summary>
	    public ScenarioModifyCoreDetailsCommand(ScenarioDetails details, ScenarioDetails preDetails)
        {
            this.details = details;

            this.preDetails = new ScenarioDetails();
            this.preDetails.CopyCoreDetailsFrom(preDetails);
            this.postDetails = new ScenarioDetails();
            this.postDetails.CopyCoreDetailsFrom(details);
        }





	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            details.CopyCoreDetailsFrom(postDetails);
        }

        public void Undo(string executorId)
        {
            details.CopyCoreDetailsFrom(preDetails);
        }

        #endregion





	    #region IAvCommand Members
        
		public string FailureMessage
        {
            get { return "There was a problem."; }
        }
        #endregion

    }










    /// <summary>
    /// Takes both feature sets explicitly and stores copies; Execute and Undo assign the stored
    /// copy itself, so afterwards details.Features and this command hold the same instance.
    /// </summary>
    public class ScenarioModifyFeaturesCommand : IUndoableAvCommand
    {
        ScenarioDetails details;

        ScenarioFeatures preFeatures;
        ScenarioFeatures postFeatures;

	    public ScenarioModifyFeaturesCommand(ScenarioDetails details, ScenarioFeatures preFeatures, ScenarioFeatures postFeatures)
        {
            this.details = details;

            // Copies are made through the ScenarioFeatures copy constructor from both arguments,
            // so the caller's own objects are not stored.
            this.preFeatures = new ScenarioFeatures(preFeatures);
            this.postFeatures = new ScenarioFeatures(postFeatures);
        }





	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            details.Features = postFeatures;
        }

        public void Undo(string executorId)
        {
            details.Features = preFeatures;
        }

        #endregion





	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem.";  }
        }

        #endregion

    }






    /// <summary>
    /// Takes both settings explicitly and assigns the stored clone itself, so after Execute or Undo
    /// the live details and this command share that PlayerSettings instance.
    /// </summary>
    public class ScenarioModifyPlayerSettingsCommand : IUndoableAvCommand
    {
        ScenarioDetails details;

        
        PlayerSettings prePlayerSettings;
        PlayerSettings postPlayerSettings;


	    /// <summary>
	    /// Both settings must be non-null, since each is cloned here.
	    /// </summary>
	    public ScenarioModifyPlayerSettingsCommand(ScenarioDetails details, PlayerSettings preSettings, PlayerSettings postSettings)
        {
            this.details = details;

            this.prePlayerSettings = preSettings.Clone();   // must clone because it's a referenced class, otherwise subsequent modifications will also modify the pre settings.
            this.postPlayerSettings = postSettings.Clone();
        }


	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            details.PlayerSettings = postPlayerSettings;
        }

        public void Undo(string executorId)
        {
            details.PlayerSettings = prePlayerSettings;
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem.";  }
        }

        #endregion

    }




    /// <summary>
    /// Same pattern for the startup script: both scripts are cloned in the constructor, so neither
    /// may be null, and the stored clone is assigned to details.Script.
    /// </summary>
    public class ScenarioModifyStartupScriptCommand : IUndoableAvCommand
    {
        ScenarioDetails details;


        
        ISimulationScript preScript;
        ISimulationScript postScript;


	    public ScenarioModifyStartupScriptCommand(ScenarioDetails details, ISimulationScript preScript, ISimulationScript postScript)
        {
            this.details = details;

            this.preScript = preScript.Clone();
            this.postScript = postScript.Clone();
        }

	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            details.Script = postScript;
        }

        public void Undo(string executorId)
        {
            details.Script = preScript;
        }

        #endregion


	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem.";  }
        }

        #endregion

    }











    /// <summary>
    /// Updates the settings object in place through CopySettingsFrom, so the reference held in
    /// settings stays the same object for everyone who has it.
    /// </summary>
    public class ModifyScenarioGlobalSettingsCommand : IUndoableAvCommand
    {
        PlayerSettings settings;
        PlayerSettings preEditSettings;
        PlayerSettings postEditSettings;

	    public ModifyScenarioGlobalSettingsCommand(PlayerSettings settings, PlayerSettings preEditSettings)
        {
            this.settings = settings;
            this.preEditSettings = preEditSettings.Clone();             // clone so referenced one is not interfered with
            this.postEditSettings = settings.Clone();
        }




	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            settings.CopySettingsFrom(postEditSettings);
        }

        public void Undo(string executorId)
        {
            settings.CopySettingsFrom(preEditSettings);
        }

        #endregion




	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "Failed to undo modification to scenario global settings."; }
        }

        #endregion
    }










    /// <summary>
    /// The controller applies the change: Execute and Undo pass the region and one stored clone to
    /// ModifyItem with executorId, and the command keeps no other state.
    /// </summary>
    public class TimelineItemModifyCommand : IUndoableAvCommand
    {
        ITimelineController controller;
        ITimelineRegion targetRegion;
        ITimelineItem preEditVersion;
        ITimelineItem postEditVersion;

	    /// <summary>
	    /// Both versions must be non-null since each is cloned; targetRegion is stored as given and
	    /// passed on every call.
	    /// </summary>
	    public TimelineItemModifyCommand(ITimelineController controller, ITimelineRegion targetRegion, ITimelineItem preEditVersion, ITimelineItem postEditVersion)
        {
            this.controller = controller;
            this.targetRegion = targetRegion;

            // Will make a copy of each version here, so that they don't interfere with one another.  Assumes the versions are cloneable.
            this.preEditVersion = preEditVersion.Clone();
            this.postEditVersion = postEditVersion.Clone();
        }





	    #region IUndoableAvCommand Members

        public void Execute(string executorId)
        {
            controller.ModifyItem(executorId, targetRegion, postEditVersion);
        }

        public void Undo(string executorId)
        {
            controller.ModifyItem(executorId, targetRegion, preEditVersion);
        }

        #endregion






	    #region IAvCommand Members

        public string FailureMessage
        {
            get { return "There was a problem modifying the item."; }
        }

        #endregion

    }

    // Use this when you need an empty command, such as for non-undoable changes that should nevertheless lead to a save (if there are other changes in the same set of command messages).
    public class EmptyCommandToForceSave : IAvCommand
    {
        public EmptyCommandToForceSave() { }

	    #region IAvCommand Members

        /// <summary>
        /// Throws on every call, so the command must not be executed in its present form; it
        /// implements only IAvCommand and has no Undo.
        /// </summary>
        public void Execute(string executorId)
        {
            throw new Exception("The command manager doesn't yet correctly handle non-undoable commands with regard to knowing if we're at an Apply point. Fix this issue before using this type of command");
        }

        public string FailureMessage
        {
            get { return "There was a problem."; }
        }

        #endregion
    }
}
