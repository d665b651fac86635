/*
 * Holds what to capture from a user: how many screenshots and camera snapshots to take and how far
 * apart, and whether and how long to record audio. It serializes through a Versioning wrapper with
 * prefixed keys; the two audio fields are read with fallback arguments of TimeSpan.Zero and None.
 * The screenshot and camera Set methods raise OnChange only when a value differs. The property
 * setters, the audio methods and ClearAudioRecordingDetails change fields without raising it. The
 * request strings feed ToString, and Equals compares all six fields.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class UserMonitoringDetails : ISerializable
    {
        private int screenshotCount;
        private TimeSpan screenshotInterval;
        private int cameraSnapshotCount;
        private TimeSpan cameraSnapshotInterval;
        private TimeSpan audioRecordingDuration;
        private AudioRecordingOption audioRecordingOption;

        /// <summary>
        /// Notifies that the user monitoring detail has changed.
        /// </summary>
        public event Action OnChange;

        /// <summary>
        /// Defaults request nothing, so HasRequests is false.
        /// </summary>
        public UserMonitoringDetails(): this(0, TimeSpan.Zero, 0, TimeSpan.Zero, AudioRecordingOption.None, TimeSpan.Zero) { }
        public UserMonitoringDetails(int screenshotCount, TimeSpan screenshotInterval, int cameraSnapshotCount, TimeSpan cameraSnapshotInterval, AudioRecordingOption audioRecordingOption, TimeSpan audioRecordingDuration)
        {
            this.screenshotCount = screenshotCount;
            this.screenshotInterval = screenshotInterval;
            this.cameraSnapshotCount = cameraSnapshotCount;
            this.cameraSnapshotInterval = cameraSnapshotInterval;
            this.audioRecordingOption = audioRecordingOption;
            this.audioRecordingDuration = audioRecordingDuration;
        }

        /// <summary>
        /// Key names must match GetObjectData exactly, including the "screenShot" and
        /// "cameraSnapShot" spellings that differ from the field names; renaming a key stops stored
        /// data from reading back.
        /// </summary>
        protected UserMonitoringDetails(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (UserMonitoringDetails));

            this.screenshotCount = info.GetInt32("UserMonitoringDetails_screenShotCount");
            this.screenshotInterval = (TimeSpan) info.GetValue("UserMonitoringDetails_screenShotInterval", typeof(TimeSpan));
            this.cameraSnapshotCount = info.GetInt32("UserMonitoringDetails_cameraSnapShotCount");
            this.cameraSnapshotInterval = (TimeSpan) info.GetValue("UserMonitoringDetails_cameraSnapShotInterval", typeof(TimeSpan));
            audioRecordingDuration = (TimeSpan) info.GetValue("UserMonitoringDetails_audioRecordingDuration", typeof (TimeSpan), TimeSpan.Zero);
            audioRecordingOption = (AudioRecordingOption) info.GetValue("UserMonitoringDetails_audioRecordingOption", typeof (AudioRecordingOption), AudioRecordingOption.None);
        }
        /// <summary>
        /// Only the six fields are written, so OnChange subscribers are not carried through
        /// serialization.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(UserMonitoringDetails));

            info.AddValue("UserMonitoringDetails_screenShotCount", screenshotCount);
            info.AddValue("UserMonitoringDetails_screenShotInterval", screenshotInterval);

            info.AddValue("UserMonitoringDetails_cameraSnapShotCount", cameraSnapshotCount);
            info.AddValue("UserMonitoringDetails_cameraSnapShotInterval", cameraSnapshotInterval);

            info.AddValue("UserMonitoringDetails_audioRecordingDuration", audioRecordingDuration);
            info.AddValue("UserMonitoringDetails_audioRecordingOption", audioRecordingOption);
        }

        public bool HasRequests
        {
            // True when any one of the three capture kinds is requested.
            get { return HasScreenshotRequests || HasCameraSnapshotRequests || HasAudioSampleRequests; }
        }
        public bool HasScreenshotRequests
        {
            get { return screenshotCount > 0;  }
        }
        public bool HasCameraSnapshotRequests
        {
            get { return cameraSnapshotCount > 0; }
        }
        public bool HasAudioSampleRequests
        {
            get { return audioRecordingOption != AudioRecordingOption.None; }
        }

        /// <summary>
        /// These setters bypass OnChange, unlike SetScreenShotDetails and SetCameraSnapShotDetails.
        /// </summary>
        public int ScreenshotCount
        {
            get { return screenshotCount; }
            set { screenshotCount = value; }
        }
        public TimeSpan ScreenshotInterval
        {
            get { return screenshotInterval; }
            set { screenshotInterval = value; }
        }
        public int CameraSnapshotCount
        {
            get { return cameraSnapshotCount; }
            set { cameraSnapshotCount = value; }
        }
        public TimeSpan CameraSnapshotInterval
        {
            get { return cameraSnapshotInterval; }
            set { cameraSnapshotInterval = value; }
        }

        /// <summary>
        /// Empty for a count of 0 or less. A count of 3 at 30 seconds gives " (requested 3
        /// screenshots, 00:00:30 apart)", and a count of 1 drops the plural s.
        /// </summary>
        public string ScreenShotRequestString
        {
            get
            {
                if ( screenshotCount <= 0) return "";
                return String.Format(" (requested {0} screenshot{1}, {2} apart)",
                                     screenshotCount, (screenshotCount != 1 ? "s" : ""), screenshotInterval);
            }
        }
        public string CameraSnapShotRequestString
        {
            get
            {
                if ( cameraSnapshotCount <= 0) return "";
                return String.Format(" (requested {0} camera snapshot{1}, {2} apart)",
                                     cameraSnapshotCount, (cameraSnapshotCount != 1 ? "s" : ""), cameraSnapshotInterval);
            }
        }
        public string AudioSampleRequestString
        {
            get
            {
                // NSeconds with a zero duration yields no text even though HasAudioSampleRequests
                // is true. The duration is printed in TimeSpan format, so 10 seconds appears as
                // "00:00:10".
                if (audioRecordingOption == AudioRecordingOption.NSeconds && audioRecordingDuration > TimeSpan.Zero)
                    return String.Format(" (requested audio sampling for {0} seconds)", audioRecordingDuration);
                if (audioRecordingOption == AudioRecordingOption.NextInject)
                    return String.Format(" (requested audio sampling until next inject)");
                return "";
            }
        }
        public AudioRecordingOption AudioRecordingOption
        {
            get { return audioRecordingOption; }
        }
        public TimeSpan AudioRecordingDuration
        {
            get { return audioRecordingDuration;}
        }

        public void ClearScreenshotDetails()
        {
            SetScreenShotDetails(0, TimeSpan.Zero);
        }
        /// <summary>
        /// The parameterless form requests a single screenshot with a zero interval. Both it and
        /// ClearScreenshotDetails go through the two-argument overload, so OnChange fires only on
        /// an actual change.
        /// </summary>
        public void SetScreenShotDetails()
        {
            SetScreenShotDetails(1, TimeSpan.Zero);
        }
        public void SetScreenShotDetails(int count, TimeSpan interval)
        {
            // Comparing before assigning keeps repeated identical calls from raising OnChange.
            if (screenshotCount != count || screenshotInterval != interval)
            {
                screenshotCount = count;
                screenshotInterval = interval;
                fireUserMonitoringChange();
            }
        }
        public void ClearCameraSnapshotDetails()
        {
            SetCameraSnapShotDetails(0, TimeSpan.Zero);
        }
        public void SetCameraSnapShotDetails()
        {
            // Requests a single camera snapshot with a zero interval, routed through the comparing
            // overload.
            SetCameraSnapShotDetails(1, TimeSpan.Zero);
        }
        public void SetCameraSnapShotDetails(int count, TimeSpan interval)
        {
            if (cameraSnapshotCount != count || cameraSnapshotInterval != interval)
            {
                cameraSnapshotCount = count;
                cameraSnapshotInterval = interval;
                fireUserMonitoringChange();
            }
        }
        /// <summary>
        /// Resets audio to no request without raising OnChange.
        /// </summary>
        public void ClearAudioRecordingDetails()
        {
            audioRecordingDuration = TimeSpan.Zero;
            audioRecordingOption = AudioRecordingOption.None;
        }

        public override bool Equals(Object obj)
        {
            // A reference match short-circuits; otherwise any non-UserMonitoringDetails, including
            // null, is unequal, and all six fields must match.
            if (this == obj) return true;

            UserMonitoringDetails other = obj as UserMonitoringDetails;
            if (other == null) return false;

            if (screenshotCount != other.screenshotCount) return false;
            if (!screenshotInterval.Equals(other.screenshotInterval)) return false;

            if (cameraSnapshotCount != other.cameraSnapshotCount) return false;
            if (!cameraSnapshotInterval.Equals(other.cameraSnapshotInterval)) return false;

            if (!audioRecordingDuration.Equals(other.audioRecordingDuration)) return false;
            if (!audioRecordingOption.Equals(other.audioRecordingOption)) return false;

            return true;
        }

        public override String ToString()
        {
            // Each non-empty request string goes on its own tab-indented line under the heading;
            // with no requests a single fallback line is returned.
            if (HasRequests)
            {
                string screenShotRequestString = ScreenShotRequestString;
                string cameraSnapShotRequestString = CameraSnapShotRequestString;
                string audioSampleRequestString = AudioSampleRequestString;
                return String.Format("User Monitoring:{0}{1}{2}{3}",
                    Environment.NewLine,
                    String.IsNullOrEmpty(screenShotRequestString) ? "" : String.Format("\t{0}{1}", screenShotRequestString, Environment.NewLine),
                    String.IsNullOrEmpty(cameraSnapShotRequestString) ? "" : String.Format("\t{0}{1}", cameraSnapShotRequestString, Environment.NewLine),
                    String.IsNullOrEmpty(audioSampleRequestString) ? "" : String.Format("\t{0}{1}", audioSampleRequestString, Environment.NewLine));
            }
            return String.Format("No User Monitoring requested{0}", Environment.NewLine);
        }

        public UserMonitoringDetails Clone()
        {
            // MemberwiseClone also copies the OnChange delegate, so the clone starts out invoking
            // the same handlers; later subscriptions on either object stay separate.
            return (UserMonitoringDetails) this.MemberwiseClone();
        }
        private void fireUserMonitoringChange()
        {
            if (OnChange != null) OnChange();
        }

        public void SetAudioRecordingOptionToNSecond(double audioDuration)
        {
            // Fractional seconds are kept, so 2.5 gives a 2.5-second duration. Neither audio
            // setter raises OnChange.
            audioRecordingDuration = TimeSpan.FromSeconds(audioDuration);
            audioRecordingOption = AudioRecordingOption.NSeconds;
        }

        public void SetAudioRecordingOptionToNextInject()
        {
            audioRecordingDuration = TimeSpan.Zero;
            audioRecordingOption = AudioRecordingOption.NextInject;
        }
    }
}
