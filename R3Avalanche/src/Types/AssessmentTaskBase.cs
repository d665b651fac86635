using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A base item in an assessment job
    /// </summary>
    [Serializable]
    public abstract class AssessmentTaskBase : IAssessmentTask, ITimelineItemAutoGenerator, ISerializable
    {
        // data
        protected Guid guid = Guid.NewGuid();

        /// <summary>
        /// Constructor
        /// </summary>
        protected AssessmentTaskBase() { }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected AssessmentTaskBase(SerializationInfo original_info, StreamingContext context)
        {
            // A fresh guid is passed as the fallback, so a task read without a stored guid still
            // gets a unique identity.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(AssessmentTaskBase));

            guid = (Guid)info.GetValue("AssessmentTaskBase_guid", typeof(Guid), Guid.NewGuid());
        }

        /// <summary>
        /// Serialization support
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AssessmentTaskBase));

            info.AddValue("AssessmentTaskBase_guid", guid);
        }

        /// <summary>
        /// get our guid
        /// </summary>
        Guid IAssessmentTask.Guid
        {
            // Explicit interface implementation: readable only through an IAssessmentTask
            // reference, which is how AssessmentJob compares task.Guid.
            get { return guid; }
        }

        #region IAssessmentTask Members

        /// <summary>
        /// the generator's id is our identity
        /// </summary>
        Guid ITimelineItemAutoGenerator.GeneratorId
        {
            // Same value as the task guid; AssessmentJob.GetGeneratorById relies on the two being
            // equal.
            get { return guid; }
        }

        /// <summary>
        /// get any sub tasks we contain, or null if none
        /// </summary>
        public virtual List<IAssessmentTask> SubTasks
        {
            // Null, not an empty list, marks a leaf. Code walking the tree must test for null.
            get { return null; }
        }

        /// <summary>
        /// Ask for our subtask to be informed that the session history has changed
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="history"></param>
        /// <param name="markings"></param>
        public virtual void RefreshAutoMarkings(string executorId, SessionHistory history, SessionMarkings markings)
        {
            // do nothing by default
        }

        /// <summary>
        /// Reevaluate our competencies
        /// </summary>
        /// <param name="competencies"></param>
        public virtual void RefreshCompetencies(SessionCompetencies competencies)
        {
            // do nothing by default
        }

        #endregion

        #region ITimelineItemAutoGenerator

        /// <summary>
        /// basically no move support for us
        /// </summary>
        public virtual bool SupportsAutoGenMoving
        {
            // An override returning true should also override IsAutoGenMoveAllowed and
            // HandleUserRequestsAutoGenItemMove. Otherwise those still refuse and ignore every
            // move.
            get { return false; }
        }

        /// <summary>
        /// basically no move support for us
        /// </summary>
        /// <param name="track"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public virtual bool IsAutoGenMoveAllowed(TrackReference track, double time)
        {
            // no moving
            return false;
        }

        /// <summary>
        /// Where are we (only relevant if we support move)
        /// </summary>
        public virtual TrackReference CurrentAutoGenTrack
        {
            get { return TrackReference.UNKNOWN_TRACK; }
        }

        /// <summary>
        /// Where are we supposedly (only relevant if we support move)
        /// </summary>
        public virtual double CurrentAutoGenTimeInSeconds
        {
            get { return 0; }
        }

        /// <summary>
        /// How should our generated item appear on the timeline
        /// </summary>
        /// <param name="userDetailsLookup"></param>
        /// <returns></returns>
        public string GetGeneratorFriendlyName(IUserDetailsSource userDetailsLookup)
        {
            // The timeline label is the same text as the task heading.
            return GetHeading(userDetailsLookup);
        }

        /// <summary>
        /// handle a user's request for a move
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="track"></param>
        /// <param name="time"></param>
        public virtual void HandleUserRequestsAutoGenItemMove(string executorId, TrackReference track, double time)
        {
            // do nothing by default
        }

        #endregion

        #region abstract AssessmentTaskBase Members

        /// <summary>
        /// Get our heading (abstract)
        /// </summary>
        /// <param name="userDetailsLookup"></param>
        /// <returns></returns>
        public abstract string GetHeading(IUserDetailsSource userDetailsLookup);

        /// <summary>
        /// Are we complete or not? (abstract)
        /// </summary>
        public abstract bool Completed { get; }

        /// <summary>
        /// How should our icon appear (abstract)
        /// </summary>
        public abstract string IconNickname { get; }

        /// <summary>
        /// Set our completion flag (abstract)
        /// </summary>
        /// <param name="executorId"></param>
        /// <param name="nowCompleted"></param>
        public abstract void SetCompleted(string executorId, bool nowCompleted);
        #endregion

        #region Task handling
        /// <summary>
        /// Subclasses raise this through fireTaskEvent, since a C# event can only be invoked by its
        /// declaring class.
        /// </summary>
        public event AssessmentTaskEventHandler OnTaskEvents;

        /// <summary>
        /// support for cloning
        /// </summary>
        /// <returns></returns>
        public virtual IAssessmentTask Clone()
        {
            // CriterionEvaluationTask overrides this so its clone keeps the guid and rebinds its
            // evaluation handler.
            return SerializeUtils.Clone(this);
        }

        /// <summary>
        /// Fire Task has Changed event
        /// </summary>
        protected virtual void fireTaskEvent(string executorId, AssessmentTaskEventArgs args)
        {
            // Null while nothing is subscribed.
            if (OnTaskEvents != null)
            {
                OnTaskEvents(executorId, args);
            }
        }
        #endregion
    }
}
