/*
 * Defines timeline submissions for monitoring captures and audio. UserMonitoringSubmissionBase
 * pins RowPlacement to the audio row for screenshots, camera snapshots and audio samples.
 * AudioBookmarkSubmission derives straight from UserSubmissionBase but overrides RowPlacement to
 * the same row. Each type builds its icon, synopsis and details text from Category and Username.
 * For serialization, each calls the base serialization constructor and base GetObjectData before
 * handling any fields of its own.
 */
using System;
using System.Linq;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Shared parent for monitoring captures; subclasses inherit the audio-row placement and the
    /// attachment handling of UserSubmissionWithAttachmentBase.
    /// </summary>
    [Serializable]
    public abstract class UserMonitoringSubmissionBase : UserSubmissionWithAttachmentBase
    {
        /// <summary>
        /// Overload without a content id, used by camera snapshots; the other overload carries the
        /// attachment id.
        /// </summary>
        protected UserMonitoringSubmissionBase(string username, string category, TimeSpan startTime, TimeSpan duration)
            : base(username, category, startTime, duration)
        {
        }

        protected UserMonitoringSubmissionBase(string username, string category, TimeSpan startTime, TimeSpan duration, String contentId)
            : base(username, category, startTime, duration, contentId)
        {
        }

        protected UserMonitoringSubmissionBase(SerializationInfo original_info, StreamingContext context) : base(original_info, context) { }

        /// <summary>
        /// nb: hardcoded to fit this class type.
        /// </summary>
        public override TrackRowId RowPlacement
        {
            get { return TrackRowId.AudioRow; }
        }
    }

    /// <summary>
    /// Submission of a screenshot
    /// </summary>
    [Serializable]
    public class ScreenshotSubmission : UserMonitoringSubmissionBase
    {
        /// <summary>
        /// Screenshots are instants: duration is fixed at TimeSpan.Zero and only the content id
        /// varies.
        /// </summary>
        public ScreenshotSubmission(string username, string category, TimeSpan startTime, String contentId)
            : base(username, category, startTime, TimeSpan.Zero, contentId)
        {
        }

        protected ScreenshotSubmission(SerializationInfo original_info, StreamingContext context) : base(original_info, context) { }

        public override string IconNickname
        {
            get { return TimelineIconIds.UserMonitoringScreenshot; }
        }

        public override string Synopsis
        {
            // Example: Category "Exam" and Username "u1" give "Exam Screenshot from u1"; the
            // details text is identical.
            get { return String.Format("{0} Screenshot from {1}", this.Category, this.Username); }
        }

        public override string DetailsText
        {
           
            get { return String.Format("{0} Screenshot from {1}", this.Category, this.Username); }
        }
    }

    /// <summary>
    /// Submission of a camera snapshot
    /// </summary>
    [Serializable]
    public class CameraSnapshotSubmission : UserMonitoringSubmissionBase
    {
        /// <summary>
        /// Unlike screenshots, no content id is accepted, so the base is built through the overload
        /// without one; duration is also zero.
        /// </summary>
        public CameraSnapshotSubmission(string username, string category, TimeSpan startTime)
            : base(username, category, startTime, TimeSpan.Zero)
        {
        }

        protected CameraSnapshotSubmission(SerializationInfo original_info, StreamingContext context) : base(original_info, context) { }

        public override string IconNickname
        {
            get { return TimelineIconIds.UserMonitoringCameraSnapshot; }
        }

        public override string Synopsis
        {
            get { return String.Format("{0} Camera Snapshot from {1}", this.Category, this.Username); }
        }

        public override string DetailsText
        {
            get { return String.Format("{0} Camera Snapshot from {1}", this.Category, this.Username); }
        }
    }

   
    /// <summary>
    /// Submission of one audio bookmark
    /// </summary>
    [Serializable]
    public class AudioBookmarkSubmission : UserSubmissionBase
    {
        /// <summary>
        /// Derives from UserSubmissionBase rather than the monitoring base and takes no content id.
        /// It keeps an explicit duration and overrides RowPlacement to the same audio row.
        /// </summary>
        public AudioBookmarkSubmission(string username, string category, TimeSpan startTime, TimeSpan duration)
            : base(username, category, startTime, duration)
        { }

        protected AudioBookmarkSubmission(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
        {
            var info = original_info.GetDeserializer(context, typeof(AudioSubmission));

            
        }

        public override void GetObjectData(SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = original_info.GetSerializer(context, typeof(AudioSubmission));

          
        }


        /// <summary>
        /// Shares the conference-recording icon with AudioConferenceRecordingSubmission and with
        /// on-air AudioSubmission entries.
        /// </summary>
        public override string IconNickname
        {
            get { return TimelineIconIds.AudioConferenceRecording; }
        }
       
        public override string Synopsis
        {
            get { return "Audio Recording"; }
        }
        
        public override string DetailsText
        {
            get { return "Audio Recording"; }
        }


        public override TrackRowId RowPlacement
        {
            get { return TrackRowId.AudioRow; }
        }
    }
         
    
    /// <summary>
    /// Submission of one audio sample
    /// </summary>
    [Serializable]
    public class AudioSubmission: UserMonitoringSubmissionBase
    {
        /// <summary>
        /// When true, the entry shows as a site broadcast rather than a user sample: the icon and
        /// synopsis switch, but the details text does not.
        /// </summary>
        private bool isOnAirBroadcast;

        /// <summary>
        /// Kept and serialized, but it does not affect any display text in this class.
        /// </summary>
        private AudioSubmissionPurpose purpose;


        /// <summary>
        /// For on air samples, pass in isOnAirBroadcast parameter.
        /// </summary>
         public AudioSubmission(string username, string category, TimeSpan startTime, TimeSpan duration, String contentId, bool isOnAirBroadcast, AudioSubmissionPurpose purpose)
            : base(username, category, startTime, duration, contentId)
        {
            this.isOnAirBroadcast = isOnAirBroadcast;
            this.purpose = purpose;
        }

        protected AudioSubmission(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
        {
            ISerializationInfo info = original_info.GetDeserializer(context, typeof(AudioSubmission));
            // False and UserMonitoring are passed as fallbacks for these reads; the key strings
            // must match those written in GetObjectData.
            isOnAirBroadcast = info.GetBoolean("AudioSubmission_isOnAirBroadcast", false);
            purpose = info.GetValue("AudioSubmission_purpose", AudioSubmissionPurpose.UserMonitoring);
        }

        public override void GetObjectData(SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // Base fields are written first, then this type's two entries under class-prefixed
            // keys, mirroring the read order of the constructor.
            base.GetObjectData(original_info, context);
            ISerializationInfo info = original_info.GetSerializer(context, typeof(AudioSubmission));
            info.AddValue("AudioSubmission_isOnAirBroadcast", isOnAirBroadcast);
            info.AddValue("AudioSubmission_purpose", purpose);
        }

        public AudioSubmissionPurpose Purpose
        {
            get { return purpose; }
        }


        public override string IconNickname
        {
            get {
                return this.isOnAirBroadcast ? TimelineIconIds.AudioConferenceRecording : TimelineIconIds.UserMonitoringAudioSample;
            }
        }
       
        public override string Synopsis
        {
            get { 
                // Example: on air gives "Site is On Air"; otherwise Category "Ops" and Username
                // "u1" give "Ops Audio Sample from u1".
                return this.isOnAirBroadcast ?  "Site is On Air" : String.Format("{0} Audio Sample from {1}", this.Category, this.Username);
            }
        }

        public override string DetailsText
        {
            // Ignores isOnAirBroadcast, so on-air entries still show the audio sample wording
            // here.
            get { return String.Format("{0} Audio Sample from {1}", this.Category, this.Username); }
        }

        public bool IsOnAirBroadcast
        {
            get { return isOnAirBroadcast; }
        }
    }
}
