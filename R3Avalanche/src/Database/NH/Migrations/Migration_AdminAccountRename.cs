/*
 * Migration 201609200001 renames the user whose login is "admin" to "System Administrator". It
 * registers a small local users mapping, opens an NHibernate session with the same mapping, loads
 * that one row by key, updates both name fields when the row exists, and commits its own
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FluentMigrator;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.Database.NH.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    /// <summary>
    /// The runner adds no transaction here. migrateUp opens and commits its own NHibernate
    /// transaction.
    /// </summary>
    [Migration(201609200001, TransactionBehavior.None)]
    public class Migration_AdminAccountRename : DatabaseMigration
    {
        public override void Up()
        {
            Execute.WithConnection(migrateUp);
        }

        private void migrateUp(IDbConnection databaseConnection, IDbTransaction dbTransaction)
        {
            // The same list feeds SetMappings and GetNHibernateSession, so the registered mapping
            // and the session agree.
            var mappings = new List<Type>
            {
                typeof (DbUser201609200000Map)
            };
            SetMappings(mappings);

            using (var session = GetNHibernateSession<DbUser201609200000>(databaseConnection, mappings))
            using (var transaction = session.BeginTransaction())
            {
                // Loads by primary key. NHibernate's Get returns null when no row has login
                // "admin".
                var adminUser = session.Get<DbUser201609200000>("admin");
                if (adminUser != null)
                {
                    adminUser.firstname = "System";
                    adminUser.lastname = "Administrator";
                    session.Update(adminUser);
                }
                // The commit runs even when no admin row exists, in which case the transaction
                // holds no changes.
                transaction.Commit();
            }
        }

        public override void Down()
        {
        }


        /// <summary>
        /// Snapshot of three columns of the users table. Equality compares all three fields with
        /// object.Equals, so two null names count as equal.
        /// </summary>
        public class DbUser201609200000 : IEquatable<DbUser201609200000>
        {
            public virtual string login { get; set; }
            public virtual string firstname { get; set; }
            public virtual string lastname { get; set; }

            private static bool EqualsInternal(DbUser201609200000 left, DbUser201609200000 right)
            {
                return object.Equals(left.login, right.login)
                    && object.Equals(left.firstname, right.firstname)
                    && object.Equals(left.lastname, right.lastname);
            }

            public virtual bool Equals(DbUser201609200000 other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                return EqualsInternal(this, other);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                return GetType() == obj.GetType() && EqualsInternal(this, (DbUser201609200000)obj);
            }

            public static bool operator ==(DbUser201609200000 left, DbUser201609200000 right)
            {
                return object.Equals(left, right);
            }

            public static bool operator !=(DbUser201609200000 left, DbUser201609200000 right)
            {
                return !object.Equals(left, right);
            }
        }

        public class DbUser201609200000Map : ClassMapping<DbUser201609200000>
        {
            public DbUser201609200000Map()
            {
                Table("users");

                Id(x => x.login, idmap =>
                {
                    // Assigned means the application supplies login values and NHibernate
                    // generates no key.
                    idmap.Generator(Generators.Assigned);
                    idmap.Column("login");
                }
                    );

                // No column is named, so the property name is used as the column name.
                Property(x => x.firstname);
                Property(x => x.lastname);
            }
        }
    }
}
