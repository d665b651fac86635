/*
 * Abstract base for project tracks that places a window of an embedded media file on the project's
 * main timeline. A track stores the window's start and end in file seconds, where the window
 * begins in project seconds, looping flags and a volume. Subclasses supply the media's real
 * duration and a way to clone themselves around new content; the base class combines these into a
 * capped end and a virtual start used when projects are sliced.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public abstract class MediaTrack
    {
        private string trackName;
        private double innerStartAtSeconds;
        private double innerEndAtSeconds;
        private double mainTimelineStartAtSeconds;
        private double loopingDuration;
        private bool isLooping;
        private double volumePercentage;

        #region Constructors

        protected MediaTrack(string trackName, double innerStartAtSeconds, double innerEndAtSeconds, 
            double mainTimelineStartAtSeconds, bool isLooping)
        {
            this.trackName = trackName;
            this.innerStartAtSeconds = innerStartAtSeconds;
            this.innerEndAtSeconds = innerEndAtSeconds;
            this.mainTimelineStartAtSeconds = mainTimelineStartAtSeconds;
            this.isLooping = isLooping;
            // default: infinite non-declined looped playback
            this.loopingDuration = double.PositiveInfinity;
            this.volumePercentage = 1;
        }

        /// <summary>
        /// Chains to the main constructor, which resets looping duration and volume to defaults, so
        /// both are copied again afterwards.
        /// </summary>
        protected MediaTrack(MediaTrack reference):this(reference.trackName, reference.innerStartAtSeconds, reference.innerEndAtSeconds,
            reference.mainTimelineStartAtSeconds, reference.isLooping)
        {
            this.loopingDuration = reference.loopingDuration;
            this.volumePercentage = reference.volumePercentage;
        }

        #endregion

        #region Public Properties

        public string TrackName
        {
            get
            {
                return trackName;
            }

            set
            {
                trackName = value;
            }
        }

        /// <summary>
        /// Start timestamp in embedded file, seconds from start of the file
        /// </summary>
        public double InnerStartAtSeconds
        {
            get
            {
                return innerStartAtSeconds;
            }

            set
            {
                innerStartAtSeconds = value;
            }
        }        
        /// <summary>
        /// End timestamp in embedded file, seconds from start of the file
        /// </summary>
        public double InnerEndAtSeconds
        {
            get
            {
                return innerEndAtSeconds;
            }

            set
            {
                innerEndAtSeconds = value;
            }
        }

        public bool IsLooping
        {
            get
            {
                return isLooping;
            }
            set
            {
                isLooping = value;
            }
        }

        public double VolumePercentage
        {
            get
            {
                return volumePercentage;
            }

            set
            {
                // Values are clipped into 0..1, for example 1.5 becomes 1 and -0.2 becomes 0; the
                // constructors bypass this and start at 1.
                volumePercentage = MathUtils.ClipToRange(value, 0d, 1d);
            }
        }
        
        /// <summary>
        /// Start timestamp for whole project, seconds from start of the project
        /// </summary>
        public double MainTimelineStartAtSeconds
        {
            get
            {
                return mainTimelineStartAtSeconds;
            }
            set
            {
                mainTimelineStartAtSeconds = value;
            }
        }
        
        /// <summary>
        /// Duration of the repetitive track playback when IsLooping is set to true, in seconds. Use double.PositiveInfinity value
        /// to set infinite playback.
        /// </summary>
        public double LoopingDurationInSeconds
        {
            get
            {
                return loopingDuration;
            }
            set
            {
                loopingDuration = value;
            }
        }

        #endregion
        
        #region Public Methods

        public abstract double MediaDurationInSeconds { get; }

        public abstract MediaTrack CreateCloneWithContent(EmbeddedFile content);

        #endregion

        /// <summary>
        /// Keeps the window inside the file: an inner end of 30 with 25 seconds of media gives 25.
        /// </summary>
        public double CappedEndAtSeconds
        {
            get
            {
                return Math.Min(innerEndAtSeconds, MediaDurationInSeconds);
            }
        }

        /// <summary>
        /// Project time at which the file's zero second would play: main start 10 and inner start 2
        /// give 8, which may be negative.
        /// </summary>
        public double VirtualStart
        {
            get
            {
                return mainTimelineStartAtSeconds - innerStartAtSeconds;
            }
        }
    }
}
