/*
 * Marks an audio conference recording on the timeline as a user submission with an attached
 * content id. It adds no fields of its own, so its serialization constructor and GetObjectData
 * only pass through to the base. Its icon, synopsis and details text are fixed whatever username
 * or category is given.
 */
using System;
using R3.Avalanche.Timeline;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class AudioConferenceRecordingSubmission : UserSubmissionWithAttachmentBase
    {
        /// <summary>
        /// Uses the base overload that takes no duration.
        /// </summary>
        public AudioConferenceRecordingSubmission(string username, string category, TimeSpan startTime, string contentId)
            : base(username, category, startTime, contentId)
        { 
        }

        public override string IconNickname
        {
            get { return TimelineIconIds.AudioConferenceRecording; }
        }

        public override string Synopsis
        {
            get { return "Audio Conference Recording"; }
        }

        public override string DetailsText
        {
            get { return "Audio Conference Recording"; }
        }

        protected AudioConferenceRecordingSubmission(SerializationInfo original_info, StreamingContext context) : base(original_info, context) { }
        public override void GetObjectData(SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(original_info, context);
        }
    }
}
