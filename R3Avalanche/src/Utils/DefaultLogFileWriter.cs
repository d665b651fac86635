using System;
using System.Diagnostics;
using R3.Avalanche.Types;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Writes each entry straight to the Windows Application event log under a configurable source
    /// name.
    /// </summary>
    public class DefaultLogFileWriter : MarshalByRefObjectPersistent, ILogWriter
    {
        private const string LOG_NAME = "Application";
        private const string OBNOTIX_DEFAULT = "Obnotix";
        private static readonly object logFileWriteLock = new object();
        private string loggingSourceName;

        public DefaultLogFileWriter() : this(OBNOTIX_DEFAULT)
        {
        }

        public DefaultLogFileWriter(string loggingSourceName)
        {
            this.loggingSourceName = loggingSourceName;
        }

        public void SetLoggingSourceName(string loggingSourceName)
        {
            this.loggingSourceName = loggingSourceName;
        }

        /// <summary>
        /// Writes the information to a logging destination.
        /// </summary>
        /// <param name="entryType">Type of the entry.</param>
        /// <param name="entryText">The entry text.</param>
        public void LogEntry(EventLogEntryType entryType, string entryText)
        {
            string sourceName = loggingSourceName ?? OBNOTIX_DEFAULT;
            // The lock is static, so all instances serialize the existence check, source creation
            // and write. Creating an event source normally needs administrator rights.
            lock (logFileWriteLock)
            {
                if (!EventLog.SourceExists(sourceName))
                    EventLog.CreateEventSource(sourceName, LOG_NAME);
                EventLog.WriteEntry(sourceName, entryText, entryType);
            }
        }

        /// <summary>
        /// Flushes data to the log destination.
        /// </summary>
        public void Flush()
        {
            // This implementation writes after each iteration so it
            // doesn't need to do anything.
        }

        /// <summary>
        /// Disposes & closes the instance of the log writer.
        /// </summary>
        public void Dispose()
        {
            // No disposal to do
        }
    }
}
