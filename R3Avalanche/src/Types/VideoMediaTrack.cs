/*
 * A media track whose content is an EmbeddedFile video. The public constructor and the setter
 * reject null. MediaDurationInSeconds reads the embedded file's duration. CreateCloneWithContent
 * copies the base track settings and swaps in the given file.
 */
using System;

namespace R3.Avalanche.Types {
    [Serializable]
    public class VideoMediaTrack : MediaTrack {
        private EmbeddedFile embeddedVideo;
        public VideoMediaTrack(string trackName, double innerStartAtSeconds, double innerEndAtSeconds, double mainTimelineStartAtSeconds, bool isLooping, EmbeddedFile embeddedVideo)
            : base(trackName, innerStartAtSeconds, innerEndAtSeconds, mainTimelineStartAtSeconds, isLooping) {
            if (embeddedVideo == null)
                throw new ArgumentException(@"Embedded Video can't be null");
            this.embeddedVideo = embeddedVideo;
        }

        /// <summary>
        /// This copy constructor skips the null check, so CreateCloneWithContent(null) gives a
        /// video-less track, as MediaTrackCache stores.
        /// </summary>
        private VideoMediaTrack(VideoMediaTrack videoTrack, EmbeddedFile embeddedVideo)
            : base(videoTrack) {
            this.embeddedVideo = embeddedVideo;
        }

        public EmbeddedFile EmbeddedVideo {
            get
            {
                return embeddedVideo;
            }
            set
            {
                if (value == null)
                    throw new ArgumentException(@"Embedded Video can't be null");
                embeddedVideo = value;
            }
        }

        public override double MediaDurationInSeconds {
            // For example, a 90.5-second video gives 90.5. On a video-less clone, this throws
            // NullReferenceException.
            get { return embeddedVideo.MediaDuration.TotalSeconds; }
        }

        public override MediaTrack CreateCloneWithContent(EmbeddedFile content) {
            return new VideoMediaTrack(this,content);
        }
    }
}
