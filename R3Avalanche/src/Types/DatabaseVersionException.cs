/*
 * Reports a mismatch between the database and the running software as one of four kinds. It turns
 * that kind into a short caption and, when no message was given, into a default user-facing text.
 * The alias names map the migration service's terms onto the same underlying values. As a result,
 * Caption and Message handle an alias exactly like the kind it equals.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class DatabaseVersionException : ApplicationException
    {
        /// <summary>
        /// Only the first four members have distinct values, and both switches below have a case
        /// for each of them.
        /// </summary>
        public enum DatabaseVersionExceptionType
        {
            DatabaseIsTooOld,
            DatabaseIsTooNew,
            DatabaseIsInvalid,
            DatabaseNotSupported,

            // The names the migration service gives the types above.
            ClientIsTooOld = DatabaseIsTooNew,
            /// <summary>
            /// Aliases share the value of the kind they name, so UnknownDatabaseProcessorFactory
            /// reads as DatabaseNotSupported everywhere.
            /// </summary>
            UnknownDatabaseProcessorFactory = DatabaseNotSupported,
            UpgradeCancelled = DatabaseIsTooOld,
        }

        /// <summary>
        /// A message with no kind is treated as DatabaseIsTooOld.
        /// </summary>
        public DatabaseVersionException(string message) : this(DatabaseVersionExceptionType.DatabaseIsTooOld, message) { }
        /// <summary>
        /// The empty message makes Message fall back to the default text for the given kind.
        /// </summary>
        public DatabaseVersionException(DatabaseVersionExceptionType type) : this(type, "") { }
        /// <summary>
        /// The kind is kept in a field, not in the base message, and both Caption and Message
        /// switch on it.
        /// </summary>
        public DatabaseVersionException(DatabaseVersionExceptionType type, string message) : base(message) { this.type = type; }
        protected DatabaseVersionException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// DatabaseIsInvalid and DatabaseNotSupported share one caption, but Message still tells
        /// them apart.
        /// </summary>
        public string Caption
        {
            get
            {
                switch (this.type)
                {
                    case DatabaseVersionExceptionType.DatabaseIsTooOld:
                        return "Database Upgrade Required";
                    case DatabaseVersionExceptionType.DatabaseIsTooNew:
                        return "Database Not Compatible";
                    case DatabaseVersionExceptionType.DatabaseIsInvalid:
                        return "Database Problem Detected";
                    case DatabaseVersionExceptionType.DatabaseNotSupported:
                        return "Database Problem Detected";
                    default:
                        // Only an enum value outside the four kinds, such as a cast integer,
                        // reaches this branch.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override string Message
        {
            get
            {
                // A caller's non-empty message wins, so the per-kind text below is used only for
                // null or empty messages.
                if (!string.IsNullOrEmpty(base.Message)) return base.Message;
                switch (this.type)
                {
                    case DatabaseVersionExceptionType.DatabaseIsTooOld:
                        return "Your Avalanche database was created by a different version of the software.\n\r"
                            + "Contact support@vendor.example for information on how to upgrade your database to the correct version.";
                    case DatabaseVersionExceptionType.DatabaseIsTooNew:
                        return "Your Avalanche database has already been updated to a newer version of Avalanche than the one you are running. \n\r"
                            + "Please check you are running the latest version of Avalanche and try again.";
                    case DatabaseVersionExceptionType.DatabaseIsInvalid:
                        return "Your Avalanche database has not been properly created. This could be due to a non-standard machine configuration. Please contact support@vendor.example for information on resolving this issue.";
                    case DatabaseVersionExceptionType.DatabaseNotSupported:
                        return "The Avalanche database type isn't supported. Please contact support@vendor.example for information on resolving this issue.";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        #region private members
        /// <summary>
        /// Defaults to the first enum member when nothing assigns it.
        /// </summary>
        private DatabaseVersionExceptionType type;
        #endregion
    }
}
