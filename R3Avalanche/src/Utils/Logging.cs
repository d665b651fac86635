using System;
using System.Diagnostics;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// A destination for log entries.
	/// </summary>
	public interface ILogWriter : IDisposable
	{
		void LogEntry(EventLogEntryType entryType, string entryText);
		void Flush();
	}

	/// <summary>
	/// Where DebugUtils writes; nothing is written while it is null.
	/// </summary>
	public static class DebugSettings
	{
		public static ILogWriter LogWriter { get; set; }
	}

	/// <summary>
	/// The program's event log, written under the source name that the program sets at start.
	/// </summary>
	public static class MyEventLog
	{
		private static readonly DefaultLogFileWriter writer = new DefaultLogFileWriter();

		public static ILogWriter Writer
		{
			get { return writer; }
		}

		public static void SetLoggingSourceName(string loggingSourceName)
		{
			writer.SetLoggingSourceName(loggingSourceName);
		}

		/// <summary>
		/// Writes the entry; a failure to write is ignored, so logging never stops the program.
		/// </summary>
		public static void WriteEntry(string entryText, EventLogEntryType entryType)
		{
			try
			{
				writer.LogEntry(entryType, entryText);
			}
			catch (Exception)
			{
			}
		}

		public static void Shutdown()
		{
			writer.Flush();
		}
	}

	/// <summary>
	/// Times the block it is created for (with using) and logs how long it took.
	/// </summary>
	public sealed class SpeedProfiler : IDisposable
	{
		private readonly string description;
		private readonly Stopwatch stopwatch = Stopwatch.StartNew();

		public SpeedProfiler(string description)
		{
			this.description = description;
		}

		public void Dispose()
		{
			stopwatch.Stop();
			DebugUtils.DebugWriteLine(string.Format("{0} took {1} ms", description, stopwatch.ElapsedMilliseconds));
		}
	}
}
