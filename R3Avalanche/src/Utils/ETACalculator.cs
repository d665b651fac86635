/*
 * Keeps a queue of timed progress samples and takes the rate from the change between the oldest
 * and newest ones. ETR divides the remaining progress by that rate, and ETA adds the result to the
 * local clock.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Estimates when a task ends from its progress (0 to 1) over the last maximumDuration
	/// seconds: the ETA becomes available once minimumData samples span some time and progress
	/// has moved.
	/// </summary>
	public class ETACalculator : IETACalculator
	{
		private readonly int minimumData;
		private readonly TimeSpan maximumDuration;
		private readonly Queue<KeyValuePair<DateTime, float>> samples = new Queue<KeyValuePair<DateTime, float>>();

		public ETACalculator(int minimumData, double maximumDuration)
		{
			this.minimumData = minimumData;
			this.maximumDuration = TimeSpan.FromSeconds(maximumDuration);
		}

		public void Reset()
		{
			samples.Clear();
		}

		public void Update(float progress)
		{
			DateTime now = DateTime.UtcNow;
			samples.Enqueue(new KeyValuePair<DateTime, float>(now, progress));
			// Samples older than maximumDuration are dropped only while more than minimumData
			// remain, so a slow task still keeps enough points.
			while (samples.Count > minimumData && now - samples.Peek().Key > maximumDuration)
			{
				samples.Dequeue();
			}
		}

		public bool ETAIsAvailable
		{
			get { return samples.Count >= minimumData && progressPerSecond() > 0; }
		}

		public DateTime ETA
		{
			get { return ETAIsAvailable ? DateTime.Now + ETR : DateTime.MaxValue; }
		}

		public TimeSpan ETR
		{
			get
			{
				double rate = progressPerSecond();
				if (rate <= 0)
				{
					return TimeSpan.MaxValue;
				}
				float latest = 0;
				foreach (var sample in samples)
				{
					latest = sample.Value;
				}
				// For example, a latest value of 0.4 at a rate of 0.01 per second leaves 0.6 /
				// 0.01 = 60 seconds; progress above 1 gives zero.
				return TimeSpan.FromSeconds(Math.Max(0, 1 - latest) / rate);
			}
		}

		private double progressPerSecond()
		{
			if (samples.Count < 2)
			{
				return 0;
			}
			KeyValuePair<DateTime, float> first = samples.Peek(), last = first;
			foreach (var sample in samples)
			{
				last = sample;
			}
			double seconds = (last.Key - first.Key).TotalSeconds;
			// A single sample or equal timestamps give 0, which keeps ETAIsAvailable false and ETR
			// at MaxValue.
			return seconds <= 0 ? 0 : (last.Value - first.Value) / seconds;
		}
	}
}
