/*
 * Holds a database type and connection string as a value whose properties are set only through its
 * constructors. It also has factory methods that build SQLite connection strings with
 * SQLiteConnectionStringBuilder. Equality and the hash code are based on both properties, so two
 * instances with the same type and string count as equal.
 */
using System;
using System.Data.SQLite;

namespace R3.Avalanche.Database.NH
{
    
    [Serializable]
    public class NHDBConfiguration : IDatabaseConfigurationInfo 
    {
        public NHDBType DbType { get; private set; }
        public string ConnectionString { get; private set; }

        /// <summary>
        /// Leaves DbType at its enum default and ConnectionString null, since the setters are
        /// private and nothing else assigns them.
        /// </summary>
        internal NHDBConfiguration() { }
        public NHDBConfiguration(NHDBType dbType, string connectionString)
        {
            DbType = dbType;
            ConnectionString = connectionString;
        }

        public static IDatabaseConfigurationInfo CreateSQLiteConfiguration(string dbFile) 
        {
            return CreateSQLiteConfiguration(dbFile, null);
        }

        public static IDatabaseConfigurationInfo CreateSQLiteConfiguration(string dbFile, string password) 
        {
            var builder = new SQLiteConnectionStringBuilder {
                DataSource = dbFile,
                Version = 3
            };
            // A null or empty password both leave the Password key out of the built string.
            if (!String.IsNullOrEmpty(password)) {
                builder.Password = password;
            }

            return new NHDBConfiguration(NHDBType.SQLite, builder.ToString());
        }

        public virtual bool Equals(NHDBConfiguration obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals(obj.DbType, DbType) && Equals(obj.ConnectionString, ConnectionString);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a subclass is never equal to a base
            // instance, even with matching values.
            if (obj.GetType() != typeof (NHDBConfiguration)) return false;
            return Equals((NHDBConfiguration) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: a null ConnectionString adds 0, so the hash is DbType's hash times 397.
                // Unchecked lets the multiplication wrap around instead of throwing.
                return (DbType.GetHashCode()*397) ^ (ConnectionString != null ? ConnectionString.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return String.Format("DbType: {0}, ConnectionString: {1}", DbType, ConnectionString);
        }

        public NHDBConfiguration Clone()
        {
            return new NHDBConfiguration(DbType, ConnectionString);
        }
    }
}
