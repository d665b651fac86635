/*
 * Places one audio clip on a mix timeline: where it starts, how long it lasts, whether it loops,
 * how loud it is and where the audio comes from.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class MixedAudioTrack
	{
		private double startInSeconds;
		private double durationInSeconds;
		private bool isLooping;
		private double volumePercentage;
        private AudioClipSource audioClipSource;
		
		public MixedAudioTrack(double startInSeconds, double durationInSeconds, bool isLooping, AudioClipSource audioClipSource)
		{
			this.startInSeconds = startInSeconds;
			this.durationInSeconds = durationInSeconds;
			this.isLooping = isLooping;
            this.audioClipSource = audioClipSource;
			
			// Volume starts at full, 1; the setter passes any later value through ClipToRange(0,
			// 1).
			volumePercentage = 1;
		}
		
		public double StartInSeconds { get { return startInSeconds; } set { startInSeconds = value; } }
		/// <summary>
		/// Read-only: the duration is fixed at construction, while start, looping and source can be
		/// changed later.
		/// </summary>
		public double DurationInSeconds { get { return durationInSeconds; } }
		public bool IsLooping { get { return isLooping; } set { isLooping = value; } }
		public double VolumePercentage { get { return volumePercentage; } set { volumePercentage = value.ClipToRange( 0, 1 ); } }
        public AudioClipSource AudioClipSource { get { return audioClipSource; } set { audioClipSource = value; } }
	}
}
