/*
 * Audio kind of MediaTrack that pairs the base timing fields with a MediaAudioClipSource. The
 * source supplies the track's media duration, and cloning copies the timing from the base class
 * while asking the source for a copy bound to new embedded content.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class AudioMediaTrack : MediaTrack
    {
        private MediaAudioClipSource audioClipSource;

        #region Constructors

        public AudioMediaTrack(string trackName, double innerStartAtSeconds, double innerEndAtSeconds, double mainTimelineStartAtSeconds,
                               bool isLooping, MediaAudioClipSource audioClipSource) :
            base(trackName, innerStartAtSeconds, innerEndAtSeconds, mainTimelineStartAtSeconds, isLooping)
        {
            this.audioClipSource = audioClipSource;
        }

        /// <summary>
        /// Used only by CreateCloneWithContent: the base copy constructor copies name, timings,
        /// looping and volume, then the clip source is re-created around the given content.
        /// </summary>
        private AudioMediaTrack(AudioMediaTrack reference, EmbeddedFile content) : 
            base(reference)
        {
            audioClipSource = reference.audioClipSource.CreateCloneWithContent(content);
        }

        #endregion

        #region Public Properties

        public MediaAudioClipSource AudioClipSource
        {
            get
            {
                return audioClipSource;
            }
            set
            {
                audioClipSource = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Read from the clip source's Duration, so a track shorter than its InnerEndAtSeconds is
        /// clamped by the base class's CappedEndAtSeconds.
        /// </summary>
        public override double MediaDurationInSeconds
        {
            get
            {
                return audioClipSource.Duration.TotalSeconds;
            }
        }

        public override MediaTrack CreateCloneWithContent(EmbeddedFile content)
        {
            return new AudioMediaTrack(this, content);
        }
        
        #endregion
    }
}
