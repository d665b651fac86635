using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A submission that was uploaded from a client as a whiteboard recording user submission.  This serves as an
    /// item placed on the scenario timeline as well as a means for the client to get informatoin
    /// about those already uploaded, to avoid redundant data transfer.
    /// </summary>
    [Serializable]
    public class WhiteboardRecordingSubmission : UserSubmissionWithAttachmentBase
    {
        #region Construction
        //this is needed for the client, so the system can create the mp4 bytes afterwards
        public WhiteboardRecordingSubmission(string username, string category, TimeSpan startTime, string contentId)
            : base(username, category, startTime, contentId)
        {
        }
        #endregion

        #region Serialization
        /// <summary>
        /// This class adds no fields of its own, so serialization is handled entirely by the base
        /// class. The constructor is public, unlike the protected ones in sibling types.
        /// </summary>
        public WhiteboardRecordingSubmission(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
        #endregion

        #region TimelineItem Members

        public override string IconNickname
        {
            get { return TimelineIconIds.UserWhiteboardSubmission; }
        }

        /// <summary>
        /// startTime uses the default TimeSpan format; for example, 90 seconds shows as 00:01:30.
        /// </summary>
        public override string Synopsis
        {
            get { return string.Format("Whiteboard recording submission starting at {0}", startTime); }
        }

        /// <summary>
        /// The details repeat the synopsis because there is no other content to show.
        /// </summary>
        public override string DetailsText
        {
            get { return Synopsis; }
        }
        #endregion

    }
}
