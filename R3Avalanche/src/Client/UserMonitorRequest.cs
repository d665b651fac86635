using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client
{
    /// <summary>
    /// Class that contains the requests sent to the users.
    /// </summary>
    public class UserMonitorRequest : ITaggable
    {
        /// <summary>
        /// Constants that regroups the current types of request we can send to the users.
        /// </summary>
        public const string CATEGORY_SCREENSHOT = "Screenshot";
        /// <summary>
        /// These category strings double as tags and are compared with ==, so changing one changes
        /// which requests report a duration.
        /// </summary>
        public const string CATEGORY_CAMERA_SNAPSHOT = "Camera Snapshot";
        public const string CATEGORY_AUDIO_SAMPLE = "Audio Sample";

        private string category;

        private AudioRecordingOption audioRecordingOption;
        private TimeSpan audioRecordingDuration;

        private bool isOnAirBroadcast;

        /// <summary>
        /// Constructors are private so requests come only from the factory methods below. This one
        /// leaves the audio option and duration at their default values.
        /// </summary>
        private UserMonitorRequest(string category)
        {
            this.category = category;
            isOnAirBroadcast = false;
        }

        private UserMonitorRequest(string category, AudioRecordingOption audioRecordingOption, TimeSpan audioRecordingDuration, bool isOnAirBroadcast)
        {
            this.category = category;
            this.audioRecordingOption = audioRecordingOption;
            this.audioRecordingDuration = audioRecordingDuration;
            this.isOnAirBroadcast = isOnAirBroadcast;
        }
    
        /// <summary>
        /// Factory method for creating screenshot requests for users.
        /// </summary>
        /// <returns>The request for the user's screenshot.</returns>
        public static UserMonitorRequest CreateScreenshotRequest()
        {
            return new UserMonitorRequest(CATEGORY_SCREENSHOT);
        }
        
        /// <summary>
        /// Factory method for creating camera snapshot requests for users
        /// </summary>
        /// <returns>The request for the user's camera snapshot.</returns>
        public static UserMonitorRequest CreateCameraSnapshotRequest()
        {
            return new UserMonitorRequest(CATEGORY_CAMERA_SNAPSHOT);
        }
        
        /// <summary>
        /// Factory method for creating audio sample requests for users
        /// </summary>
        /// <param name="audioRecordingOption">Option indicating whether to send the audio data to the scenario starter, the facilitators or kommuniKate.</param>
        /// <param name="audioRecordingDuration">The duration of the audio recording.</param>
        /// <param name="isOnAirBroadcast">Flag indicating whether or not the recording should be broadcast locally (over VOIP) prior to sending.</param>
        /// <returns>The request for the user's audio sample.</returns>
        public static UserMonitorRequest CreateAudioSampleRequest(AudioRecordingOption audioRecordingOption, TimeSpan audioRecordingDuration, bool isOnAirBroadcast)
        {
            return new UserMonitorRequest(CATEGORY_AUDIO_SAMPLE, audioRecordingOption, audioRecordingDuration, isOnAirBroadcast);
        }

        #region ITaggable Members

        /// <summary>
        /// Property used by taggable interface, which returns the category.
        /// </summary>
        public string Tag
        {
            // Tag and Category return the same string, so taggable consumers can group requests by
            // category.
            get
            {
                return category;
            }
        }

        #endregion

        /// <summary>
        /// Property for the category of the monitor request.
        /// </summary>
        public string Category
        {
            get { return category; }
        }

        /// <summary>
        /// Property for the duration of the request.
        /// </summary>
        public TimeSpan Duration
        {
            get 
            {
                // Only audio sample requests carry a duration. Asking any other request for it
                // throws NotSupportedException, so check Category first.
                if (category == CATEGORY_AUDIO_SAMPLE)
                {
                    return audioRecordingDuration;
                }
                else
                {
                    throw new NotSupportedException(string.Format("User monitoring request type \"{0}\" does not have a duration.", category));
                }
            }
        }

        /// <summary>
        /// Property for the audio recording option of the request.
        /// </summary>
        public AudioRecordingOption AudioRecordingOption
        {
            get 
            {
                // Screenshot and camera requests return the enum's default value here, not a
                // chosen option.
                return audioRecordingOption;
            }
        }

        /// <summary>
        /// Property for whether the audio should be broadcast locally prior to sending.
        /// </summary>
        public bool IsOnAirBroadcast
        {
            get { return isOnAirBroadcast; }
        }

        /// <summary>
        /// Property for the screenshot category of a request.
        /// </summary>
        public static string ScreenshotCategory { get { return CATEGORY_SCREENSHOT; } }

        /// <summary>
        /// Property for the camera snapshot category of a request.
        /// </summary>
        public static string CameraSnapshotCategory { get { return CATEGORY_CAMERA_SNAPSHOT; } }

        /// <summary>
        /// Property for the audio sample category of a request.
        /// </summary>
        public static string AudioSampleCategory { get { return CATEGORY_AUDIO_SAMPLE; } }

        /// <summary>
        /// Creates a string, which is especially useful for debugging.
        /// </summary>
        /// <returns>A string representation.</returns>
        public override string ToString()
        {
            // Example: a five-second audio request prints "UserMonitorRequest for Audio Sample
            // (00:00:05)", and a screenshot request prints "UserMonitorRequest for Screenshot".
            return string.Format("UserMonitorRequest for {0}{1}", category,
                    (category == CATEGORY_AUDIO_SAMPLE) ? string.Format(" ({0})", audioRecordingDuration) : "");
        }
    }
}
