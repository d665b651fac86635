// Stand-in for log4net's S3Appender (not served): no S3 bucket is reached. The events are
// buffered and, every TimeInterval ms and on Flush/Close, appended to the file
// <LocalBucketRoot>/<S3BucketName>/<S3FileName>.<S3FileExtension>, where the bucket would keep it.
using System;
using System.IO;
using System.Text;
using System.Threading;
using log4net.Core;

namespace log4net.Appender
{
    public class S3Appender : AppenderSkeleton
    {
        private readonly StringBuilder buffer = new StringBuilder();
        private readonly object bufferLock = new object();
        private Timer flushTimer;

        /// <summary>
        /// The folder that stands in for S3: each bucket is a sub-folder.
        /// </summary>
        public static string LocalBucketRoot = Path.Combine(Path.GetTempPath(), "S3Appender");

        public string S3BucketName { get; set; }
        public string S3AccessKeyID { get; set; }
        public string S3SecretAccessKey { get; set; }
        public string S3FileName { get; set; }
        public string S3FileExtension { get; set; }
        public string S3RegionName { get; set; }

        /// <summary>
        /// How often, in ms, the buffered events are written out.
        /// </summary>
        public int TimeInterval { get; set; }

        /// <summary>
        /// Where the log is kept: a bucket name with '/' in it makes nested folders.
        /// </summary>
        public string ObjectPath
        {
            get
            {
                var bucket = (S3BucketName ?? "").Replace('/', Path.DirectorySeparatorChar).Trim(Path.DirectorySeparatorChar);
                return Path.Combine(LocalBucketRoot, bucket, S3FileName + "." + S3FileExtension);
            }
        }

        public override void ActivateOptions()
        {
            base.ActivateOptions();
            if (TimeInterval > 0)
            {
                flushTimer = new Timer(state => Flush(), null, TimeInterval, TimeInterval);
            }
        }

        protected override bool RequiresLayout
        {
            get { return true; }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            var text = RenderLoggingEvent(loggingEvent);
            lock (bufferLock)
            {
                buffer.Append(text);
            }
        }

        public void Flush()
        {
            lock (bufferLock)
            {
                if (buffer.Length == 0)
                {
                    return;
                }
                var path = ObjectPath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, buffer.ToString());
                buffer.Clear();
            }
        }

        protected override void OnClose()
        {
            if (flushTimer != null)
            {
                flushTimer.Dispose();
                flushTimer = null;
            }
            Flush();
            base.OnClose();
        }
    }
}
