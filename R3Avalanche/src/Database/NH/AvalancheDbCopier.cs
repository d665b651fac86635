#region

using System;
using System.Diagnostics;
using System.Linq;
using NHibernate;
using Npgsql;
using NHibernate.Criterion;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;
using ISession = NHibernate.ISession;
using ITransaction = NHibernate.ITransaction;

#endregion

namespace R3.Avalanche.Database.NH
{
    /// <summary>
    /// Copies database contents between two NHibernate session factories, or clones a PostgreSQL
    /// database by piping pg_dump into psql.
    /// </summary>
    public class AvalancheDbCopier
    {
        /// <summary>
        /// Characters that cmd.exe treats as operators or line breaks; values containing any of
        /// them are never put into the shell command.
        /// </summary>
        private static readonly char[] shellSpecialCharacters = { '&', '|', '<', '>', '^', '"', '\r', '\n' };

        public static void CopyAvalancheDb(
           ISessionFactory sourceFactory, ISessionFactory targetFactory)
        {
            using (ISession pgSessionSource = sourceFactory.OpenSession())
            {
                using (pgSessionSource.BeginTransaction())
                {
                    using (ISession tempSessionTarget = targetFactory.OpenSession())
                    {
                        // A single target transaction covers all types: any failure throws before
                        // Commit, and disposing the transaction rolls the whole copy back.
                        using (ITransaction tx = tempSessionTarget.BeginTransaction())
                        {
                            // NOTE: All conversions have to be before their referring types!
                            migrateType<db_companyconfig, db_companyconfig>(
                              pgSessionSource, tempSessionTarget);
                            // Order matters: convertType resolves references with destination.Get,
                            // so a referenced type must already be saved in this transaction
                            // before any type that points to it.
                            migrateType<db_storageversion, db_storageversion>(
                              pgSessionSource, tempSessionTarget);
                            migrateType<db_user, db_user>(
                              pgSessionSource, tempSessionTarget);
                            migrateType<db_content, db_content>(
                              pgSessionSource, tempSessionTarget);
                            migrateType<db_submission, db_submission>(
                              pgSessionSource, tempSessionTarget);
                            migrateType<db_scenario, db_scenario>(
                              pgSessionSource, tempSessionTarget);
                            migrateType<db_competency, db_competency>(
                              pgSessionSource, tempSessionTarget);
                            migrateType<db_session, db_session>(
                              pgSessionSource, tempSessionTarget);
                            migrateType<db_historyitem, db_historyitem>(
                              pgSessionSource, tempSessionTarget);
                            migrateType<db_usergroup, db_usergroup>(
                              pgSessionSource, tempSessionTarget);
                            migrateType<db_groupassignment, db_groupassignment>(
                              pgSessionSource, tempSessionTarget);
                            migrateType<db_scenariopermission, db_scenariopermission>(
                              pgSessionSource, tempSessionTarget);
                            migrateType<db_contentusage, db_contentusage>(
                              pgSessionSource, tempSessionTarget);

                            tx.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clone the source database to the target database, which must exist.
        /// Returns false if the dump and restore could not be run.
        /// </summary>
        public static bool CloneDatabaseUsingDumpAndRestore(
            string sourceDbConnectionString, string targetDbConnectionString)
        {
            // This will spawn a command window using System.Diagnostics.Process, and send the command to cmd.exe
            //  Specifically, the cmd.exe will run the below code.  pg_dump will be executed and output the 
            //  database sql, which will be piped to a command on the server.  That command will execute the SQL
            //  which will be loaded into the database.

            NpgsqlConnectionStringBuilder sourceConnection = new NpgsqlConnectionStringBuilder(sourceDbConnectionString);
            NpgsqlConnectionStringBuilder targetConnection = new NpgsqlConnectionStringBuilder(targetDbConnectionString);

            // The bin directory may contain spaces, so it is checked with allowSpaces; all other
            // values must have no whitespace at all.
            string pgBinDirectory = ConfigUtils.GetConfig("PostgresBinDirectory", false, false);

            object[] connectionValues =
            {
                sourceConnection.Username, sourceConnection.Password, sourceConnection.Host, sourceConnection.Database,
                targetConnection.Username, targetConnection.Password, targetConnection.Host, targetConnection.Database
            };
            // Port is not checked because it is numeric. An empty or null value passes the check.
            if (!connectionValues.All(value => isSafeForCommand(value, false)) || !isSafeForCommand(pgBinDirectory, true))
            {
                return false;
            }

            // Placeholder {10} comes last in the argument list but first in the text. User names
            // and passwords are percent-encoded; the other connection values go in as they are.
            string command = string.Format("cd {10} & pg_dump postgresql://{0}:{1}@{2}:{3}/{4} | psql -v ON_ERROR_STOP=1 postgresql://{5}:{6}@{7}:{8}/{9}",
                Uri.EscapeDataString(sourceConnection.Username ?? ""), Uri.EscapeDataString(sourceConnection.Password ?? ""), sourceConnection.Host, sourceConnection.Port, sourceConnection.Database,
                Uri.EscapeDataString(targetConnection.Username ?? ""), Uri.EscapeDataString(targetConnection.Password ?? ""), targetConnection.Host, targetConnection.Port, targetConnection.Database, pgBinDirectory);

            try
            {
                Process process = new Process();

                System.Diagnostics.ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.FileName = "cmd.exe";
                startInfo.Arguments = "/C " + command;

                process.StartInfo = startInfo;
                process.Start();
                // A command that runs longer than 600000 ms or exits with a non-zero code, as psql
                // does when a statement of the restore fails, returns false.
                if (!process.WaitForExit(600000) || process.ExitCode != 0) // 10 minutes
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when the text holds a shell special character, or whitespace where spaces
        /// are not allowed. Null or empty text returns true.
        /// </summary>
        private static bool isSafeForCommand(object value, bool allowSpaces)
        {
            string text = Convert.ToString(value);
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }
            if (text.IndexOfAny(shellSpecialCharacters) >= 0)
            {
                return false;
            }
            return allowSpaces || !text.Any(char.IsWhiteSpace);
        }


        /// <summary>
        ///   Migrate instances of a given type from the Avalanche Postgres Database to the Avalanche test database
        /// </summary>
        /// <typeparam name="TInput"> type, that should be migrated </typeparam>
        /// <typeparam name="TOutput"> type, which is then created </typeparam>
        /// <param name = "pgSession">Session to connect to the Avalanche Postgres Database</param>
        /// <param name = "tSession">Session to connect to the Avalanche Test Database</param>
        private static void migrateType<TInput, TOutput>(
            ISession pgSession, ISession tSession)
                where TInput : class
                where TOutput : class
        {
            DBCopierUtils.MigrateType<TInput, TOutput>(
                    pgSession, tSession, null, convertType);
        }

        /// <summary>
        ///   The two connections you can use to convert from types <see cref="source"/> into <see cref="destination"/>
        /// </summary>
        /// <param name="source">An open connection to the database of the class that was loaded from your list</param>
        /// <param name="destination">An open connection to the database that you want to save the item to</param>
        /// <param name="sourceType">The type of the object from <see cref="source"/> ie SimTypes.db_scenario</param>
        /// <param name="sourceValue">The instance that came from <see cref="source"/> or one of it's own object references</param>
        private static object convertType(
            ISession source, ISession destination, Type sourceType, object sourceValue)
        {
            // Byte arrays, Guids and strings are passed through as they are.
            if (sourceType == typeof (byte[]))
            {
                return sourceValue;
            }
            if (sourceType == typeof (Guid))
            {
                return sourceValue;
            }
            if (sourceType == typeof (string))
            {
                return sourceValue;
            }
            if (sourceType.IsValueType)
            {
                return sourceValue;
            }
            if (sourceType == typeof(db_scenario))
            {
                var sourceScenario = (db_scenario) sourceValue;
                // Scenarios have a composite key, so a transient db_scenario carrying scenarioid
                // and vernumber serves as the id for Get.
                return destination.Get<db_scenario>(new db_scenario()
                {
                    scenarioid = sourceScenario.scenarioid,
                    vernumber = sourceScenario.vernumber
                });
            }
            if (sourceType == typeof(db_session))
            {
                var sourceSession = (db_session) sourceValue;
                // Returns the row already saved in the destination with the same id; null if it
                // has not been copied yet, and the caller turns that into an error.
                return destination.Get<db_session>(sourceSession.id);
            }
            if (sourceType == typeof(db_usergroup))
            {
                var sourceGroup = (db_usergroup) sourceValue;
                return destination.Get<db_usergroup>(sourceGroup.groupid);
            }
            if (sourceType == typeof(db_content))
            {
                var sourceContent = (db_content) sourceValue;
                return destination.Get<db_content>(sourceContent.id);
            }
            if (sourceType == typeof(db_submission))
            {
                var sourceSubmission = (db_submission) sourceValue;
                return destination.Get<db_submission>(sourceSubmission.id);
            }
            // Any other reference type stops here; each new entity type referenced by a migrated
            // type needs its own branch above.
            string message = string.Format("Unhandled conversion of type {0}", sourceType.Name);
            Devel.DebuggerBreak();
            throw new ArgumentException(message);
        }
    }
}
