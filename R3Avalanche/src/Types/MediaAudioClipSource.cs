/*
 * A serializable audio source that is exactly one of two kinds: an attached EmbeddedFile or a
 * resource id. The factories set the matching field and leave the other null. AudioResourceId and
 * AttachedAudio each throw ArgumentException when read on the wrong kind. Duration uses the
 * attached file's length, or one second for resource audio.
 */
using System;

namespace R3.Avalanche.Types {
    [Serializable]
    public class MediaAudioClipSource {
        private AudioClipSourceType clipSourceType;
        private string audioResourceId;
        private EmbeddedFile attachedAudio;

        /// <summary>
        /// This constructor is private, so only the factories and CreateCloneWithContent can set
        /// the fields.
        /// </summary>
        private MediaAudioClipSource(AudioClipSourceType clipSourceType, string audioResourceId, EmbeddedFile attachedAudio) {
            this.clipSourceType = clipSourceType;
            this.audioResourceId = audioResourceId;
            this.attachedAudio = attachedAudio;
        }

        public static MediaAudioClipSource CreateEmbeddedAudio(EmbeddedFile embeddedAudio) {
            return new MediaAudioClipSource(AudioClipSourceType.AttachedAudio, null, embeddedAudio);
        }

        public static MediaAudioClipSource CreateResourceAudio(string audioResourceId) {
            return new MediaAudioClipSource(AudioClipSourceType.AvalancheResource, audioResourceId, null);
        }

        public AudioClipSourceType ClipSourceType {
            get { return clipSourceType; }
        }

        public string AudioResourceId {
            get {
                ensureSourceType(AudioClipSourceType.AvalancheResource);
                return audioResourceId;
            }
        }

        public EmbeddedFile AttachedAudio {
            get
            {
                ensureSourceType(AudioClipSourceType.AttachedAudio);
                return attachedAudio;
            }
        }
        
        public TimeSpan Duration {
            get {
                switch (clipSourceType) {
                    case AudioClipSourceType.AttachedAudio:
                        return attachedAudio.MediaDuration;
                    case AudioClipSourceType.AvalancheResource:
                        // Resource audio always reports a fixed duration of one second.
                        return TimeSpan.FromSeconds(1);
                    default:
                        // Reached only by an AudioClipSourceType value that neither factory
                        // produces.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void ensureSourceType(AudioClipSourceType clipSourceType) {
            if (this.clipSourceType != clipSourceType) {
                throw new ArgumentException(@"This call should be done on audio with source type " + clipSourceType);
            }
        }

        public MediaAudioClipSource CreateCloneWithContent(EmbeddedFile content) {
            // Keeps the kind and resource id and replaces only the attachment. On a resource
            // source the new content is stored, but AttachedAudio still throws because the kind
            // has not changed.
            return new MediaAudioClipSource(clipSourceType, audioResourceId, content);
        }
    }
}
