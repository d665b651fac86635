using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Generators;
using FluentMigrator.Runner.Generators.SQLite;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Runner.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace R3.Avalanche.Database.NH.Utils
{
    /// <summary>
    /// Chooses the engine FluentMigratorDbMigrationService migrates with. FluentMigrator 7 builds its processor
    /// inside the runner's service collection, so a factory adds its engine, the connection string and the
    /// options to the runner builder.
    /// </summary>
    public interface IMigrationProcessorFactory
    {
        IMigrationRunnerBuilder Create(IMigrationRunnerBuilder runnerBuilder, string connectionString, IMigrationProcessorOptions options);
    }

    public abstract class MigrationProcessorFactory : IMigrationProcessorFactory
    {
        protected abstract IMigrationRunnerBuilder AddProcessor(IMigrationRunnerBuilder runnerBuilder);

        public IMigrationRunnerBuilder Create(IMigrationRunnerBuilder runnerBuilder, string connectionString, IMigrationProcessorOptions options)
        {
            // FluentMigrator 1.x generators were loose: what an engine can't do (SQLite's ALTER TABLE ADD FOREIGN KEY) is skipped.
            AddProcessor(runnerBuilder).Services.Configure<GeneratorOptions>(generatorOptions => generatorOptions.CompatibilityMode = CompatibilityMode.LOOSE);
            return runnerBuilder.WithGlobalConnectionString(connectionString).ConfigureGlobalProcessorOptions(processorOptions =>
            {
                if (options == null) return;
                processorOptions.PreviewOnly = options.PreviewOnly;
                processorOptions.ProviderSwitches = options.ProviderSwitches;
                if (options.Timeout.HasValue) processorOptions.Timeout = TimeSpan.FromSeconds(options.Timeout.Value);
            });
        }
    }

    public class PostgresProcessorFactory : MigrationProcessorFactory
    {
        protected override IMigrationRunnerBuilder AddProcessor(IMigrationRunnerBuilder runnerBuilder) { return runnerBuilder.AddPostgres(); }
    }

    public class SQLiteProcessorFactory : MigrationProcessorFactory
    {
        protected override IMigrationRunnerBuilder AddProcessor(IMigrationRunnerBuilder runnerBuilder)
        {
            // AddSQLite's own generator ignores the configured GeneratorOptions; this one takes them.
            runnerBuilder.AddSQLite().Services.AddScoped(serviceProvider => new SQLiteGenerator(new SQLiteQuoter(false), serviceProvider.GetRequiredService<ISQLiteTypeMap>(), serviceProvider.GetRequiredService<IOptions<GeneratorOptions>>()));
            return runnerBuilder;
        }
    }

    public class MySqlProcessorFactory : MigrationProcessorFactory
    {
        protected override IMigrationRunnerBuilder AddProcessor(IMigrationRunnerBuilder runnerBuilder) { return runnerBuilder.AddMySql5(); }
    }

    public class SqlServer2008ProcessorFactory : MigrationProcessorFactory
    {
        protected override IMigrationRunnerBuilder AddProcessor(IMigrationRunnerBuilder runnerBuilder) { return runnerBuilder.AddSqlServer2008(); }
    }

    /// <summary>
    /// Hands the runner's log messages to the announcer of the migration settings.
    /// </summary>
    public class AnnouncerLoggerProvider : ILoggerProvider
    {
        private readonly IAnnouncer _announcer;

        public AnnouncerLoggerProvider(IAnnouncer announcer) { _announcer = announcer; }

        public ILogger CreateLogger(string categoryName) { return new AnnouncerFluentMigratorLogger(_announcer); }

        public void Dispose() { }
    }

    /// <summary>
    /// The public types of an assembly that load (under Mono, which has no WPF, the program's assembly loads
    /// only in part): the runner looks for migrations among them, and NHibernateUtils for mappings.
    /// </summary>
    public class MigrationTypes : IMigrationSourceItem
    {
        private readonly Assembly _assembly;

        public MigrationTypes(Assembly assembly) { _assembly = assembly; }

        public IEnumerable<Type> MigrationTypeCandidates
        {
            get
            {
                try { return _assembly.GetExportedTypes(); }
                catch (ReflectionTypeLoadException exception) { return exception.Types.Where(type => type != null && type.IsPublic && loads(type)); }
            }
        }

        private static bool loads(Type type)
        {
            try { return typeof(IMigration).IsAssignableFrom(type) || true; }
            catch (TypeLoadException) { return false; }
        }
    }
}
