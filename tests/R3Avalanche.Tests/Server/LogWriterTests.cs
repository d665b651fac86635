/*
 * Creates a Log4NetWriter whose relative path is unique and lies under the user-specific
 * application data folder. It keeps writing warnings until a .log file whose path contains that
 * relative path appears. It then writes two more entries, flushes, and reads the file back to find
 * both messages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using R3.Avalanche.Utils;
using R3.Avalanche.Utils.LogWriters;
using Xunit;

namespace R3Avalanche.Tests.Server
{
    public class LogWriterTests
    {
        [Fact]
        public void Log4NetWriterWritesItsRollingLogFile()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each run gets its own log
            // location.
            var relativePath = "LogWriterTest-" + Guid.NewGuid().ToString("N");
            var root = Utilities.GetUserSpecificObnotixApplicationData();
            var writer = new Log4NetWriter("ServerTests", null, relativePath, null);
            try
            {
                // The appenders are attached on a worker thread, so entries are written until one
                // reaches the file.
                string logFile = null;
                // Up to 50 tries, 100 ms apart, about 5 seconds, searching every folder below
                // root.
                for (int i = 0; i < 50 && logFile == null; i++)
                {
                    writer.LogEntry(EventLogEntryType.Warning, "disk nearly full " + i);
                    Thread.Sleep(100);
                    logFile = Directory.GetFiles(root, "*.log", SearchOption.AllDirectories).FirstOrDefault(f => f.Contains(relativePath));
                }
                writer.LogEntry(EventLogEntryType.Warning, "disk nearly full");
                writer.LogEntry(EventLogEntryType.Error, "the last entry");
                // Flush pushes buffered entries to disk before the file is read.
                writer.Flush();

                Assert.NotNull(logFile);
                string content;
                // FileShare.ReadWrite lets the file open while the writer still holds it for
                // writing.
                using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    content = reader.ReadToEnd();
                }
                // This matches only the entry without a counter, since the numbered ones continue
                // with a space and a digit. It also requires a bare line feed straight after the
                // text.
                Assert.Contains(" - disk nearly full\n", content);
                Assert.Contains(" - the last entry", content);
            }
            finally
            {
                // Dispose runs in finally, even when an assert fails.
                writer.Dispose();
            }
        }
    }
}
