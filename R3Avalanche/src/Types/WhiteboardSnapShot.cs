using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// An object to represent a snap shot in time of a live whiteboard.  We do this mostly because we needed
    /// a way to easily bring the board into and out of being able to save it as a JPG.  This object has no point in
    /// being saved to a database since it only lives for a fraction of a second.
    /// </summary>
    [Serializable]
    public class WhiteboardSnapShot: UserSubmissionBase
    {
        #region Construction
        /// <summary>
        /// Construct an empty one with no state.  This object should not be sent to anyone since it has no identifying or
        /// og info.
        /// </summary>
        public WhiteboardSnapShot()
            : base(String.Empty, "", TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(0))
        {
        }

        /// <summary>
        /// The duration is always zero because a snapshot captures a single instant.
        /// </summary>
        public WhiteboardSnapShot(string username, TimeSpan startTime, WhiteboardState state)
            : base(username, "", startTime, TimeSpan.FromSeconds(0))
        {
            State = state;
        }

        #endregion
        #region Serialization
        /// <summary>
        /// State is read with no fallback value, so the stream must contain the State entry.
        /// </summary>
        protected WhiteboardSnapShot(SerializationInfo original_info, StreamingContext context)
            : base(original_info ,context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (WhiteboardSnapShot));
            State = (WhiteboardState)info.GetValue("WhiteboardSnapShot_State", typeof(WhiteboardState));
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            Versioning.GetSerializer(original_info, context, typeof (WhiteboardSnapShot)).
                AddValue("WhiteboardSnapShot_State", State);
        }
        #endregion

        public override string IconNickname
        {
            get { return TimelineIconIds.Whiteboard; }
        }

        /// <summary>
        /// Snapshots sit on the comments row instead of the whiteboards row that
        /// WhiteboardSubmission uses.
        /// </summary>
        public override TrackRowId RowPlacement
        {
            get { return TrackRowId.CommentsRow; }
        }

        public override string Synopsis
        {
            get { return "Whiteboard Snapshot"; }
        }

        /// <summary>
        /// An empty caption keeps snapshots unlabelled on the timeline.
        /// </summary>
        public override string LongCaption
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// State must be non-null here. A snapshot built with the parameterless constructor has no
        /// state.
        /// </summary>
        public override string DetailsText
        {
            get { return State.Synopsis; }
        }

        public WhiteboardState State { get; private set; }
    }
}
