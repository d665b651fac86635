using System;
using System.Diagnostics;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Utilities for making debugging easier
	/// </summary>
	public static class DebugUtils
	{
		/// <summary>
		/// Write an exception to the debug log
		/// </summary>
		/// <param name="message"></param>
		/// <param name="ex"></param>
		public static void WriteException(string message, Exception ex)
		{
			string messageFull = string.Format("{0}\r\n{1}", message ?? "", ex.ToString());
			if (ex.InnerException!=null)
			{
				messageFull += "\r\n"+ex.InnerException.StackTrace;
			}
			debugWriteLine(EventLogEntryType.Error, messageFull);
		}

		/// <summary>
		/// Write a debugging line of text
		/// </summary>
		/// <param name="message">Message to write to log</param>
		public static void DebugWriteLine(string message)
		{
			debugWriteLine(EventLogEntryType.Information, message);
		}

		/// <summary>
		/// Write a debugging line of text
		/// </summary>
		/// <param name="message">Message to write to log</param>
		private static void debugWriteLine(EventLogEntryType entryType, string message)
		{
			// Make sure this does not crash the program
			try
			{
				ILogWriter logWriter = DebugSettings.LogWriter;
				// With no writer configured, logging does nothing and the stack walk is skipped.
				if (logWriter == null) { return; }

				// Get the name of the class that called DebugWriteLine (but one level further up the call stack)
				StackFrame frame = new StackTrace().GetFrame(2);
				// Frame 2 is the caller of the public method only while both public methods call
				// this one directly; adding another layer between them would log that layer
				// instead.
				string className = frame.GetMethod().ReflectedType.Name;
				string methodName = frame.GetMethod().Name;
				// The short time format holds no date, so entries from different days show the
				// same time.
				string now = DateTime.Now.ToShortTimeString();

				// Write output to debugging stream
				logWriter.LogEntry(entryType, string.Format("{0}.{1} {2}: {3}\r\n", className, methodName, now, message ?? ""));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Just for break-pointing when desired.
		/// </summary>
		public static void DebuggerBreak()
		{
		}
	}
}
