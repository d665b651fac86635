/*
 * A serializable record of when a message was logged, where it came from and its text; ToString
 * prints source, local time, then details.
 */
using System;

namespace R3.Avalanche.Types
{
	[Serializable]
	public struct LogEntry
	{
		public DateTime time;
		public string source;
		public string details;

		public LogEntry(DateTime time, string source, string details)
		{
			this.time = time;
			this.source = source;
			this.details = details;
		}

		public override string ToString()
		{
			return String.Format("{0} - {1}: {2}", source, time.ToLocalTime(), details);
		}
	}
}
