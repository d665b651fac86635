/*
 * Describes a mix of audio tracks with an overall duration, and stores it whole as a binary file
 * using the ToByteArray and FromByteArray helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class MixedAudio
	{
		private List<MixedAudioTrack> tracks = new List<MixedAudioTrack>();
		private double durationInSeconds;
		
		public MixedAudio(double durationInSeconds)
		{
			this.durationInSeconds = durationInSeconds;
		}
		
		public double DurationInSeconds { get { return durationInSeconds; } set { durationInSeconds = value; } }
		
		/// <summary>
		/// Returns the live list, so callers add and remove tracks directly; the duration is a
		/// separate value and does not follow the tracks.
		/// </summary>
		public List<MixedAudioTrack> AudioTracks
		{
			get { return tracks; }
		}
		
		
		/// <summary>
		/// Saves the object to a binary file.
		/// </summary>
		public void SaveToFile(string savePath)
		{
			File.WriteAllBytes(savePath, this.ToByteArray());
		}
		
		/// <summary>
		/// Loads a MixedAudio from binary file.
		/// </summary>
		public static MixedAudio LoadFromFile(string avalancheAudioFile)
		{
			// The cast throws InvalidCastException when the file holds an object of some other
			// type.
			return (MixedAudio)File.ReadAllBytes(avalancheAudioFile).FromByteArray();
		}
	}
}
