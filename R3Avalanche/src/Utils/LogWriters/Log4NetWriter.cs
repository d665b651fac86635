/*
 * Sends log entries through a private log4net repository, and defines the database table and
 * appender for logs stored through NHibernate. Each Log4NetWriter creates its own repository under
 * a new GUID and configures it on a background thread. The configuration adds a rolling file
 * appender under the user's application data and, when the capability provider supplies
 * credentials and a bucket, an S3 appender. LogEntry maps event-log entry types to log4net levels
 * and can also copy each line to a plain debug file, while Flush and Dispose push out the database
 * and S3 appenders.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using NHibernate;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Types;
using AppenderSkeleton = log4net.Appender.AppenderSkeleton;

namespace R3.Avalanche.Utils.LogWriters
{
    public class Log4NetWriter : MarshalByRefObjectPersistent, ILogWriter
    {
        /// <summary>
        /// This folder is shared by every instance, and the constructor creates it when missing;
        /// each source name gets its own file inside it.
        /// </summary>
        private static readonly string DebugLogDirectory = Path.Combine(Utilities.GetTempBasePath(), "Obnotix", "Debug Logging");
        private readonly string repositoryName;
        private readonly ILoggerRepository _repository;
        private string loggingSourceName;
        private ILog _log;
        private readonly ICapabilityProvider _capabilityProvider;
        private string s3Path;
        private string serverOwnerName;
        /// <summary>
        /// This is read once per application domain; only the value debug, in any letter case,
        /// turns on the plain debug copy in LogEntry.
        /// </summary>
        private static readonly string LogLevelConfiguration = ConfigurationManager.AppSettings["LogLevel"] ?? "";
        private static readonly bool IsDebugLoggingEnabled = LogLevelConfiguration.ToLower() == "debug";

        private string LoggingRelativePath;

        public Log4NetWriter(string loggingSourceName, ICapabilityProvider capabilityProvider, string loggingRelativePath, string serverOwnerName)
        {
            if (!Directory.Exists(DebugLogDirectory)) {
                Directory.CreateDirectory(DebugLogDirectory);
            }

            // An empty relative path falls back to the source name; if both are null, the Trim
            // below throws.
            if (string.IsNullOrEmpty(loggingRelativePath)) {
                loggingRelativePath = loggingSourceName;
            }
            // Remove Leading and Trailing Slashes:
            loggingRelativePath = loggingRelativePath.Trim('/');
            // The path when client component creates its writer:
            // AgilityCore\Logs\2014_01_26__13_34_11.log
            //
            // The path when server object creates writer:
            // instructor\exercise-name\Logs\2014_01_26__13_34_11.log
            //
            // The path when server component creates its own writer:
            // instructor\exercise-name\sessions\session-name\Logs\2014_01_26__13_34_11.log

            LoggingRelativePath = loggingRelativePath;
            this.serverOwnerName = serverOwnerName;
            
            // A fresh GUID per writer keeps each writer's repository separate, so two writers with
            // the same source name still get distinct loggers and appenders.
            this.repositoryName = Guid.NewGuid().ToString();
            this._capabilityProvider = capabilityProvider;

            this.loggingSourceName = loggingSourceName;
            // The repository must exist before setLoggingSourceName, which asks log4net for a
            // logger in this repository by name.
            _repository = createRepository(repositoryName);
            setLoggingSourceName(loggingSourceName);

            // DEBUG logging:
            _debugLogFile = Path.Combine(DebugLogDirectory, loggingSourceName + ".log");

            // S3 Logging: see rules_avalanche.md for summary of logging rules for s3.
            string path = "/";
            // Builds the S3 key prefix: owner "o" and relative path "a/b" give "/o/a/b/" followed
            // by the construction day as yyyy_MM_dd. Without an owner the prefix starts at "/a/b".
            // Because the day is fixed here, a long-running writer keeps uploading under its
            // creation day.
            if (!string.IsNullOrEmpty(serverOwnerName)) {
                path += string.Format("{0}/", serverOwnerName);
            }
            path += string.Format("{0}", loggingRelativePath).Trim('/');
            s3Path = path.TrimEnd('/') + string.Format("/{0}", DateTime.Now.ToString("yyyy_MM_dd"));
        }

        private void setLoggingSourceName(string loggingSourceName)
        {
            this.loggingSourceName = loggingSourceName;
            _log = LogManager.GetLogger(repositoryName, loggingSourceName);

            // If no logger is returned, this calls Devel.DebuggerBreak and then throws
            // ArgumentException, so the writer is never constructed.
            if (_log == null)
            {
                Devel.DebuggerBreak();
                throw new ArgumentException("Failed to initialize logging mechanism.");
            }
        }

        private ILoggerRepository createRepository(string repositoryName)
        {
            var repository = LogManager.CreateRepository(repositoryName);
            // The repository is returned at once, and its appenders are set up on a thread-pool
            // thread through the delegate's BeginInvoke, so the constructor does not wait on file
            // or S3 setup.
            new Action(() => initRepository(repository)).BeginInvoke(null, null);
            return repository;
        }

        private void initRepository(ILoggerRepository repository)
        {
            //
            // rolling file appender
            //
            var appenders = new List<IAppender>();

            // The file is named by the day the appender is created, as Logs\yyyy_MM_dd.log.
            // MinimalLock keeps it open only while writing, every entry is flushed, and past about
            // one megabyte the file rolls, keeping up to ten old files.
            var rollingFileAppender = new RollingFileAppender
            {
                Layout = new PatternLayout("%d - %m%n"),
                File = currentLogFile,
                AppendToFile = true,
                MaxSizeRollBackups = 10,
                MaximumFileSize = "1000000",
                LockingModel = new FileAppender.MinimalLock(),
                ImmediateFlush = true,
            };
            // log4net applies these settings only after ActivateOptions, so this call must come
            // before the appender is registered.
            rollingFileAppender.ActivateOptions();
            appenders.Add(rollingFileAppender);

            // if Amazon credentials and an S3 log bucket are configured, also upload the log to S3.
            if (_capabilityProvider != null && _capabilityProvider.IsAmazonKeyExists &&
                !string.IsNullOrEmpty(_capabilityProvider.Amazon_S3LogBucketName) &&
                !string.IsNullOrEmpty(s3Path))
            {
                var s3Appender = new S3Appender();
                // The bucket setting carries the key prefix from the constructor, appended after
                // the bucket name.
                s3Appender.S3BucketName = _capabilityProvider.Amazon_S3LogBucketName + s3Path;
                s3Appender.S3AccessKeyID = _capabilityProvider.Amazon_AccessKey;
                s3Appender.S3SecretAccessKey = _capabilityProvider.Amazon_SecretKey;
                s3Appender.S3FileName = "avlog";
                s3Appender.S3FileExtension = "log";
                s3Appender.S3RegionName = _capabilityProvider.Amazon_RegionName;
                s3Appender.Layout = new PatternLayout
                {
                    // see http://logging.apache.org/log4net/release/sdk/log4net.Layout.PatternLayout.html
                    ConversionPattern = "%logger %C.%M - %message%newline",
                };
                // interval in ms
                s3Appender.TimeInterval = 1000;
                appenders.Add(s3Appender);
            }

            // Clears any earlier configuration so that only the appenders collected above are
            // attached.
            repository.ResetConfiguration();
            BasicConfigurator.Configure(repository, appenders.ToArray());
        }

        public void LogEntry(EventLogEntryType entryType, string entryText)
        {
            // Without a logger the entry is dropped silently, with a break only when a debugger is
            // attached.
            if (_log == null) {
                if (Devel.IsDebuggerAttached()) {
                    Devel.DebuggerBreak();
                }
                return;
            }
            switch (entryType)
            {
                case EventLogEntryType.Error:
                    _log.Error(entryText);
                    break;

                case EventLogEntryType.Warning:
                    _log.Warn(entryText);
                    break;

                // Both audit types are written at Info level, so success and failure audits cannot
                // be told apart by level.
                case EventLogEntryType.Information:
                case EventLogEntryType.SuccessAudit:
                case EventLogEntryType.FailureAudit:
                    _log.Info(entryText);
                    break;

                // Any other value, such as a number cast to the enum, throws before the debug copy
                // is written.
                default:
                    throw new ArgumentOutOfRangeException("entryType");
            }
            // The debug copy runs after the log4net call and opens, appends to and closes the
            // per-source file for each entry; the timestamp uses the current culture's format.
            if (IsDebugLoggingEnabled && Directory.Exists(DebugLogDirectory)) {
                File.AppendAllLines(_debugLogFile, new[] {DateTime.Now + ": " + entryText});
            }
        }

        public void Flush()
        {
            // Only the database and S3 appenders are flushed; the rolling file appender already
            // writes on every entry.
            foreach (var appender in _repository.GetAppenders())
            {
                var nhAppender = appender as NHDBAppender;
                var s3Appender = appender as log4net.Appender.S3Appender;

                if (nhAppender != null)
                {
                    nhAppender.Flush();
                } 
                else if (s3Appender != null)
                {
                    s3Appender.Flush();
                }
            }
        }

        public void Dispose()
        {
            // Flushing first lets the buffered appenders send their entries before Shutdown closes
            // them.
            Flush();
            _repository.Shutdown();
        }

        private string currentLogFile
        {
            // This reads logDirectory on each access, so the folder is created if needed.
            get { return $"{logDirectory}\\{DateTime.Now.ToString("yyyy_MM_dd")}.log"; }
        }

        private string logDirectory
        {
            get
            {
                // get base local app data directory for machine
                var localApplicationData = Utilities.GetUserSpecificObnotixApplicationData();

                // translate forward slashes to backslashes
                var backslashedPath = LoggingRelativePath.Replace("/", "\\");

                // append logging path
                var logDir = Path.Combine(Path.Combine(localApplicationData, backslashedPath), "Logs");

                // A relative path of "instructor/ex" resolves to the user's application data
                // folder plus instructor\ex\Logs, and the folder is ensured on every read.
                FileUtils.EnsureDirectoryExists(logDir);
                return logDir;
            }
        }

        private string _debugLogFile;
    }

    //NHibernate Mapping
    public class NHLogObject
    {
        /// <summary>
        /// The members are virtual so NHibernate can build proxies for this entity; the mapping
        /// below gives LogId a database-generated identity.
        /// </summary>
        public virtual int LogId { get; set; }

        public virtual DateTime Date { get; set; }

        public virtual string Thread { get; set; }

        public virtual string Level { get; set; }

        public virtual string Logger { get; set; }

        public virtual string Message { get; set; }
    }


    public class NHLogObjectMapping : NHibernate.Mapping.ByCode.Conformist.ClassMapping<NHLogObject>
    {
        public NHLogObjectMapping()
        {
            // The table and column names repeat the NHDBAppender constants as literals, so
            // renaming one side means renaming the other.
            Table("log4net_logging");

            Id(x => x.LogId, idmap => idmap.Generator(NHibernate.Mapping.ByCode.Generators.Identity));
            // Date is mapped as UTC, which matches the raw UTC timestamp the appender writes.
            Property(x => x.Date, map => { map.Column("log_date"); map.Type(NHibernate.NHibernateUtil.UtcDateTime); });
            Property(x => x.Thread, map => map.Column("log_thread"));
            Property(x => x.Level, map => map.Column("log_level"));
            Property(x => x.Logger, map => map.Column("log_logger"));
            Property(x => x.Message, map => map.Column("log_message"));
        }
    }

    public class NHDBAppender : AdoNetAppender
    {
        private const int DB_PARAMETER_SIZE = 100000000;

        public const string DB_TABLE_NAME = "log4net_logging";
        public const string DB_COLUMN_DATE = "log_date";
        public const string DB_COLUMN_THREAD = "log_thread";
        public const string DB_COLUMN_LEVEL = "log_level";
        public const string DB_COLUMN_LOGGER = "log_logger";
        public const string DB_COLUMN_MESSAGE = "log_message";

        private readonly NHDBConfiguration dbConfiguration;

        public NHDBAppender(NHDBConfiguration dbConfiguration)
        {
            this.dbConfiguration = dbConfiguration;
            ConnectionType = NHibernateUtils.GetDBConnectionType(dbConfiguration.DbType);
            ConnectionString = dbConfiguration.ConnectionString;
            // A buffer size of one writes each event to the database as it is logged rather than
            // in batches.
            BufferSize = 1;
            // Parameters use the :name prefix, and each one added below supplies one column, in
            // the same order as the column list.
            CommandText = String.Format("INSERT INTO {0} ({1},{2},{3},{4},{5}) VALUES (:date,:thread,:level,:logger,:message)", DB_TABLE_NAME, DB_COLUMN_DATE, DB_COLUMN_THREAD, DB_COLUMN_LEVEL, DB_COLUMN_LOGGER, DB_COLUMN_MESSAGE);

            var dateParameter = new AdoNetAppenderParameter();
            dateParameter.ParameterName = "date";
            dateParameter.DbType = System.Data.DbType.DateTime;
            // Supplies the raw UTC timestamp as a DateTime value rather than as formatted text.
            dateParameter.Layout = new RawUtcTimeStampLayout();
            AddParameter(dateParameter);

            var threadParameter = new AdoNetAppenderParameter();
            threadParameter.ParameterName = "thread";
            threadParameter.DbType = System.Data.DbType.String;
            threadParameter.Size = DB_PARAMETER_SIZE;
            // The pattern layouts render text, and the adapter lets them fill parameters that
            // expect a raw value.
            threadParameter.Layout = new Layout2RawLayoutAdapter(new PatternLayout("%thread"));
            AddParameter(threadParameter);

            var levelParameter = new AdoNetAppenderParameter();
            levelParameter.ParameterName = "level";
            levelParameter.DbType = System.Data.DbType.String;
            levelParameter.Size = DB_PARAMETER_SIZE;
            levelParameter.Layout = new Layout2RawLayoutAdapter(new PatternLayout("%level"));
            AddParameter(levelParameter);

            var loggerParameter = new AdoNetAppenderParameter();
            loggerParameter.ParameterName = "logger";
            loggerParameter.DbType = System.Data.DbType.String;
            loggerParameter.Size = DB_PARAMETER_SIZE;
            loggerParameter.Layout = new Layout2RawLayoutAdapter(new PatternLayout("%logger"));
            AddParameter(loggerParameter);

            var messageParameter = new AdoNetAppenderParameter();
            messageParameter.ParameterName = "message";
            messageParameter.DbType = System.Data.DbType.String;
            messageParameter.Size = DB_PARAMETER_SIZE;
            messageParameter.Layout = new Layout2RawLayoutAdapter(new PatternLayout("%message"));
            AddParameter(messageParameter);
        }
    }
}
