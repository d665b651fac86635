using System;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// clipSourceType decides which of resource id or attached audio is meaningful. Instances are
	/// made only through the two factories.
	/// </summary>
	[Serializable]
    public class AudioClipSource
    {
        #region static convenience methods

        
        /// <summary>
        /// Creates an embedded clip source.
        /// </summary>
        public static AudioClipSource CreateEmbeddedAudio(EmbeddedAudioClip embeddedAudio)
        {
            return new AudioClipSource(AudioClipSourceType.AttachedAudio, null, embeddedAudio);
        }

        /// <summary>
        /// Creates a resource audio clip source.
        /// </summary>
        public static AudioClipSource CreateResourceAudio(string audioResourceId)
        {
            return new AudioClipSource(AudioClipSourceType.AvalancheResource, audioResourceId, null);
        }

        #endregion
        
        #region impl

        /// <summary>
        /// The unused member is always null, as passed by the factories.
        /// </summary>
        private AudioClipSource(AudioClipSourceType clipSourceType, string audioResourceId, EmbeddedAudioClip embeddedAudio)
        {
            this.clipSourceType = clipSourceType;
            this.audioResourceId = audioResourceId;
            this.attachedAudio = embeddedAudio;
        }

        private AudioClipSourceType clipSourceType;

        private string audioResourceId;
        private EmbeddedAudioClip attachedAudio;


        #endregion

        #region public

        /// <summary>
        /// What and where this audio is comming from
        /// </summary>
        public AudioClipSourceType ClipSourceType { get { return clipSourceType; } }
        
        /// <summary>
        /// The audio resource id
        /// </summary>
        public string AudioResourceId
        {
        	get 
        	{ 
                // Throws ArgumentException if the source is not a resource.
                ensureSourceType(AudioClipSourceType.AvalancheResource);
        		return audioResourceId; 
        	}
        }
        
        /// <summary>
        /// The embedded audio
        /// </summary>
        public EmbeddedAudioClip AttachedAudio
        {
        	get
        	{
                // Throws ArgumentException if the source is not attached audio.
                ensureSourceType(AudioClipSourceType.AttachedAudio);
        		return attachedAudio;
        	}
        }
        
        /// <summary>
        /// Ensures the specified clipSourceType, throws an exception otherwise.
        /// </summary>
        private void ensureSourceType(AudioClipSourceType clipSourceType)
        {
            if (this.clipSourceType != clipSourceType)
            {
                throw new ArgumentException("This call should be done on audio with source type " + clipSourceType);
            }

        }    
        #endregion
    }
}
