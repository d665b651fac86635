/*
 * Builds NHibernate configurations and session factories from by-code mapping classes found in
 * assemblies or passed as types, picks the SQL dialect per database type, and adds helpers for
 * collection mapping, criteria, table clearing and schema checks. CreateSessionFactory calls
 * CreateConfiguration, which collects ClassMapping and ComponentMapping subclasses, compiles them
 * with convention hooks and fills a Configuration taken from a shared pool. It then sets the
 * connection string, builds a factory and compares a hash stored in a metadata row with one
 * computed from assembly and type names. On a match that factory is returned; otherwise the schema
 * is exported or migrated, a second factory is built and the new hash is written back. The pool is
 * static state guarded by a lock, and until InitialisePools runs every request gets a new
 * Configuration.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using MySql.Data.MySqlClient;
using Npgsql;
using R3.Avalanche.Server;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.Avalanche.Database.NH.Utils;
using NHibernate;
using NHibernate.AutoMigration;
using NHibernate.Cfg;
using NHibernate.Cfg.Loquacious;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Criterion;
using NHibernate.Dialect;
using NHibernate.Dialect.Schema;
using NHibernate.Driver;
using NHibernate.Exceptions;
using NHibernate.Id;
using NHibernate.Mapping;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using NHibernate.Tool.hbm2ddl;
using NHibernate.Util;
using SchemaAction = NHibernate.Mapping.SchemaAction;
using Property = NHibernate.Mapping.Property;

namespace R3.Avalanche.Database.NH
{
    /// <summary>
    /// Utility class for ease of use of nHibernate when doing queries and table mapping.
    /// Basically acts as both a helper and a bridge between postgres, sqlite and mssql when doing queries.
    /// </summary>
    public static class NHibernateUtils
    {
        /// <summary>
        /// Length given to indexed string columns, such as the dictionary key columns of MapDictionary.
        /// </summary>
        public const int MaxStringLengthForIndexedColumn = 450;

        /// <summary>
        /// Open generic definitions that isMappingType compares against the base type of each
        /// candidate. For a type written as X&lt;&gt;, GetGenericTypeDefinition returns that same
        /// open type.
        /// </summary>
        private static readonly Type COMPONENT_MAPPING_GENERIC_TYPE = typeof (ComponentMapping<>).GetGenericTypeDefinition();
        private static readonly Type CLASS_MAPPING_GENERIC_TYPE = typeof (ClassMapping<>).GetGenericTypeDefinition();
        
        // database configuration sharing
        private static ObjectPools<Configuration> configurationPools;
        /// <summary>
        /// Serialises InitialisePools and DisposePools. GetFreeConfigurationFromPool reads the pool
        /// field without taking this lock.
        /// </summary>
        private static object                     sync = new object();

        /// <summary>
        /// Creates the pool only once. Repeat calls while a pool exists do nothing. The pool uses
        /// createNewConfiguration as its factory and is given a size argument of 1.
        /// </summary>
        public static void InitialisePools()
        {
            lock (sync)
            {
                if (configurationPools == null)
                {
                    // particularly slow the first time around, so don't create lots unneededly
                    configurationPools = new ObjectPools<Configuration>(createNewConfiguration, 1);
                    configurationPools.Initialise();
                }
            }
        }

        /// <summary>
        /// Disposes the pool and clears the field. GetFreeConfigurationFromPool then falls back to
        /// fresh configurations, and a later InitialisePools can build a new pool.
        /// </summary>
        public static void DisposePools()
        {
            lock (sync)
            {
                if (configurationPools != null)
                {
                    configurationPools.Dispose();
                    configurationPools = null;
                }
            }
        }

        /// <summary>
        /// Returns a pooled configuration when the pool is initialised and a new empty
        /// Configuration otherwise, so callers behave the same either way.
        /// </summary>
        public static Configuration GetFreeConfigurationFromPool()
        {
            if (configurationPools != null)
                return configurationPools.GetFreeObject();

            return createNewConfiguration();
        }

        private static Configuration createNewConfiguration()
        {
            return new Configuration();
        }

        /// <summary>
        /// Maps only the given types, with generated ids, no forced table creation and no table
        /// prefix.
        /// </summary>
        public static ISessionFactory CreateSessionFactory(IDatabaseConfigurationInfo dbConfiguration, bool applyAutoSchemaUpdates = false,  params Type[] types)
        {
            return CreateSessionFactory(dbConfiguration, false, false, null, types, null, applyAutoSchemaUpdates);
        }

        /// <summary>
        /// Same as the type overload, but scans the given assemblies for mapping classes instead.
        /// </summary>
        public static ISessionFactory CreateSessionFactory(IDatabaseConfigurationInfo dbConfiguration, bool applyAutoSchemaUpdates = false, params Assembly[] assemblies)
        {
            return CreateSessionFactory(dbConfiguration, false, false, assemblies, null, null, applyAutoSchemaUpdates);
        }

        /// <summary>
        /// Builds the configuration for dbConfiguration.DbType and receives the schema hash as an
        /// out value. It then passes the configuration, the hash and the connection string to the
        /// string overload.
        /// </summary>
        public static ISessionFactory CreateSessionFactory(IDatabaseConfigurationInfo dbConfiguration, bool forceManualAssignedId, bool forceCreateNewTable, Assembly[] assemblies, Type[] types, string tablePrefix = null, bool applyAutoSchemaUpdates = false)
        {
            int lastSchemaHash;
            Configuration configuration;

            using (new SpeedProfiler("NHibernateUtils.CreateSessionFactory() - Creating configuration"))
            {
                configuration = CreateConfiguration(forceManualAssignedId, assemblies, types, dbConfiguration.DbType, out lastSchemaHash, tablePrefix);
            }

            return CreateSessionFactory(dbConfiguration.ConnectionString, configuration, forceCreateNewTable, lastSchemaHash, applyAutoSchemaUpdates);
        }

        /// <summary>
        /// The connection string has to be set before any schema update or factory build, because
        /// both connect to the database. The first factory only probes the stored hash; when the
        /// hash matches, no export or migration runs.
        /// </summary>
        public static ISessionFactory CreateSessionFactory(string connectionString, Configuration configuration, bool forceCreateNewTable, int lastSchemaHash, bool applyAutoSchemaUpdates = false)
        {
            try
            {
                Devel.LogInfo("Preparing connection to database...");
                // AutoQuote makes NHibernate quote table and column names that are reserved words
                // in the chosen dialect.
                configuration.DataBaseIntegration(c =>
                                                      {
                                                          c.ConnectionString = connectionString;
                                                         
                                                          //work around for https://nhibernate.jira.com/browse/NH-3153
                                                          c.KeywordsAutoImport = Hbm2DDLKeyWords.AutoQuote;
                                                      });
                // Runs an NHibernate schema update against the live database without printing the
                // script. It runs before the hash check, so it happens even when the hash later
                // matches.
                if (applyAutoSchemaUpdates)
                {
                    var schemaUpdate = new SchemaUpdate(configuration);
                    schemaUpdate.Execute(false, true);                    
                }

                Devel.LogInfo("Building database connection information...");
                using (new SpeedProfiler("NHibernateUtils.CreateSessionFactory() - Building session factory"))
                {
                    var newSessionFactory = configuration.BuildSessionFactory();
                    // A match means the database was last prepared for the same set of mapping
                    // assemblies and types, so all schema work is skipped.
                    if (isDBSessionValid(newSessionFactory, lastSchemaHash))
                    {
                        Devel.LogInfo("Previous database session is valid, reusing...");
                        return newSessionFactory;
                    }

                    Devel.LogInfo("Previous database session is not valid, creating new session...");
                }

                using (new SpeedProfiler("NHibernateUtils.CreateSessionFactory() - Updating database"))
                {
                    // SchemaExport.Create drops and recreates the mapped tables. Without the flag,
                    // the migration path runs on the existing database instead.
                    if (forceCreateNewTable)
                    {
                        Devel.LogInfo("Exporting schema...");
                        SchemaExport exporter = new SchemaExport(configuration);
                        exporter.Create(false, true); //don't print to console, but export to database - useful in tests and fresh databases
                        Devel.LogInfo("Schema exported.");
                    }
                    else
                    {
                        GenerateFluentMigrations(configuration);
                        Devel.LogInfo("Schema updated.");
                    }
                }

                using (new SpeedProfiler("NHibernateUtils.CreateSessionFactory() - Building session factory"))
                {
                    Devel.LogInfo("Building the database connection...");
                    // A second factory is built after the schema steps so that it reflects the
                    // database as it now stands.
                    ISessionFactory newSessionFactory = configuration.BuildSessionFactory();

                    Devel.LogInfo("Updating metadata...");
                    // Stores the hash so the next start can skip schema work. A failure here is
                    // only logged, never thrown.
                    updateInternalMetadata(newSessionFactory, lastSchemaHash);
                    Devel.LogInfo("Database connection established successfully.");

                    return newSessionFactory;
                }
            }
            catch (Exception ex)
            {
                // Logs the error and then rethrows with the original stack trace, so callers still
                // see the failure.
                Devel.LogError(ex, "There was a problem connecting the database");
                throw;
            }
        }

        /// <summary>
        /// Checks that each physical table marked for validation exists in the database metadata
        /// and that its columns match the mapping. It throws HibernateException on the first
        /// missing table, missing column or type mismatch. A table's schema and catalog fall back
        /// to the configured defaults when unset.
        /// </summary>
        public static void ValidateSchema
                (Dialect dialect, DatabaseMetadata databaseMetadata, ICollection<Table> tables, IDictionary<string, string> properties, NHibernate.Engine.IMapping mapping, IDictionary<string, PersistentClass> classes, IDictionary<string, NHibernate.Mapping.Collection> collections)
        {
            string defaultCatalog = PropertiesHelper.GetString(NHibernate.Cfg.Environment.DefaultCatalog, properties, null);
            string defaultSchema  = PropertiesHelper.GetString(NHibernate.Cfg.Environment.DefaultSchema, properties, null);

            foreach (Table t in tables)
            {
                if (t.IsPhysicalTable && IncludeAction(t.SchemaActions, SchemaAction.Validate))
                {
                    ITableMetadata tableInfo = databaseMetadata.GetTableMetadata(t.Name, t.Schema ?? defaultSchema, t.Catalog ?? defaultCatalog, t.IsQuoted);
                    if (tableInfo == null)
                    {
                        throw new HibernateException("Missing table: " + t.Name);
                    }

                    ValidateColumns(t, dialect, mapping, tableInfo);
                }
            }

            // Walks every persistent identifier generator from the mapped classes and identified
            // collections, and looks up each generator key as a sequence first.
            foreach (IPersistentIdentifierGenerator iface in iterateGenerators(dialect, properties, classes, collections))
            {
                string key = iface.GeneratorKey();
                if (!databaseMetadata.IsSequence(key))
                {
                    databaseMetadata.IsTable(key);
                }
            }
        }

        /// <summary>
        /// The type check is a case-insensitive prefix match of the mapped SQL type against the
        /// reported type. A mapped "varchar(255)" passes when the database reports "varchar". A
        /// reported name that the mapped type does not start with fails, and so does a missing
        /// column.
        /// </summary>
        private static void ValidateColumns(Table table, Dialect dialect, NHibernate.Engine.IMapping mapping, ITableMetadata tableInfo)
        {
            ITableMetadata tableMetadata = tableInfo;
            foreach (NHibernate.Mapping.Column col in table.ColumnIterator)
            {
                IColumnMetadata columnInfo = tableMetadata.GetColumnMetadata(col.Name);
                if (columnInfo == null)
                    throw new HibernateException(string.Format("Missing column: {0} in {1}", col.Name, table.Name));
                string sqlType = col.GetSqlType(dialect, mapping);
                bool typesAreNotEqual = !sqlType.StartsWith(columnInfo.TypeName, StringComparison.OrdinalIgnoreCase);
                if (typesAreNotEqual)
                    throw new HibernateException(string.Format("Wrong column type in {0} for column {1}. Found: {2}, Expected {3}", table.Name, col.Name, columnInfo.TypeName.ToLowerInvariant(), sqlType));
            }
        }

        /// <summary>
        /// Generators are keyed by GeneratorKey, so classes or collections that share a key give a
        /// single entry. Inherited classes are skipped because the root class owns the identifier,
        /// which is why the cast to RootClass holds.
        /// </summary>
        private static IEnumerable<IPersistentIdentifierGenerator> iterateGenerators(Dialect dialect, IDictionary<string, string> properties, IDictionary<string, PersistentClass> classes, IDictionary<string, NHibernate.Mapping.Collection> collections)
        {
            Dictionary<string, IPersistentIdentifierGenerator> generators = new Dictionary<string, IPersistentIdentifierGenerator>();

            string defaultCatalog = PropertiesHelper.GetString(NHibernate.Cfg.Environment.DefaultCatalog, properties, null);
            string defaultSchema  = PropertiesHelper.GetString(NHibernate.Cfg.Environment.DefaultSchema, properties, null);
            
            foreach (PersistentClass pc in classes.Values)
            {
                if (!pc.IsInherited)
                {
                    var id = pc.Identifier.CreateIdentifierGenerator(dialect, defaultCatalog, defaultSchema, (RootClass)pc) as IPersistentIdentifierGenerator;
                    if (id != null)
                    {
                        generators[id.GeneratorKey()] = id;
                    }
                }
            }

            foreach (NHibernate.Mapping.Collection collection in collections.Values)
            {
                if (collection.IsIdentified)
                {
                    // Only identified collections carry their own identifier, which is why the
                    // cast to IdentifierCollection is made inside this check.
                    var id = ((IdentifierCollection) collection).Identifier.CreateIdentifierGenerator(dialect, defaultCatalog, defaultSchema, null) as IPersistentIdentifierGenerator;
                    if (id != null)
                    {
                        generators[id.GeneratorKey()] = id;
                    }
                }
            }

            return generators.Values;
        }

        /// <summary>
        /// Bit test on the flags enum. It returns true when any bit of includedAction is set in
        /// actionsSource, so Validate against All gives true and Validate against None gives false.
        /// </summary>
        public static bool IncludeAction(SchemaAction actionsSource, SchemaAction includedAction)
        {
            return (actionsSource & (includedAction)) > 0;
        }

        /// <summary>
        /// Writes one error line per exception message. An empty list logs nothing.
        /// </summary>
        private static void logExceptions(IList<Exception> exceptions)
        {
            if (!exceptions.Any())
                return;

            foreach (Exception exception in exceptions)
            {
                Devel.LogError("There was a problem updating the database: {0}", exception.Message);
            }
        }

        /// <summary>
        /// Writes the metadata row holding lastSchemaHash in its own transaction. Any exception is
        /// swallowed and logged as info, so a failed write only means the next start repeats the
        /// schema work.
        /// </summary>
        private static void updateInternalMetadata(ISessionFactory new_session_factory, int lastSchemaHash)
        {
            try
            {
                using (var session = new_session_factory.OpenSession())
                using (var t = session.BeginTransaction())
                {
                    var dbMetaData = new InternalNHDBMetadata();
                    dbMetaData.LastSchemaHash = lastSchemaHash;

                    session.SaveOrUpdate(dbMetaData); //update existing row if already stored, or store new row if not.

                    t.Commit();
                    Devel.LogInfo("Database metadata was updated successfully.");
                }
            }
            catch (Exception)
            {
                Devel.LogInfo("Database metadata could not be updated - this could cause the cache to be invalidated every time.");
            }
        }

        /// <summary>
        /// Reads the metadata row by SINGLETON_ID. It returns true only when the row exists and its
        /// hash equals lastSchemaHash. Any exception, such as the table not existing yet on a fresh
        /// database, leads to false, and so does a missing row.
        /// </summary>
        private static bool isDBSessionValid(ISessionFactory oldSessionFactory, int lastSchemaHash)
        {
            try
            {
                using (var session = oldSessionFactory.OpenSession())
                {
                    var dbMetaData = session.Get<InternalNHDBMetadata>(InternalNHDBMetadata.SINGLETON_ID);
                    if (dbMetaData != null)
                        return dbMetaData.LastSchemaHash == lastSchemaHash;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Compiles by-code mappings into a configuration for dbType. The hooks make classes and
        /// any-properties non-lazy and give property and element columns a length of 1000000000.
        /// Null assemblies or types are treated as empty.
        /// </summary>
        public static Configuration CreateConfiguration(bool forceManualAssignedId, Assembly[] assemblies, Type[] types, NHDBType dbType, out int lastSchemaHash, string tablePrefix = null)
        {
            assemblies = assemblies ?? new Assembly[0];
            // Copies the caller's types into a new list and appends InternalNHDBMetadataMap, so
            // the metadata table is always mapped and the caller's array is left unchanged.
            types      = new List<Type>(types ?? new Type[0]) {typeof (InternalNHDBMetadataMap)}.ToArray();

            // Computed after the metadata map is appended, so that type is part of every hash.
            lastSchemaHash = getLastSchemaHash(assemblies, types);
            ConventionModelMapper mapper = new ConventionModelMapper();

            // Lazy(false) on every class means entities load without proxies, so they stay usable
            // after their session closes.
            mapper.BeforeMapClass += (modelInspector, type, classCustomizer) => 
                classCustomizer.Lazy(false);

            mapper.BeforeMapAny += (modelInspector, member, propertyCustomizer) =>
                propertyCustomizer.Lazy(false);

            mapper.BeforeMapProperty += (modelInspector, member, propertyCustomizer) => 
                propertyCustomizer.Length(1000000000);

            mapper.BeforeMapElement += (modelInspector, member, collectionRelationElementCustomizer) => 
                collectionRelationElementCustomizer.Length(1000000000);

            // Replaces the id generator with Assigned after each class is mapped, so the
            // application must set ids before saving.
            if (forceManualAssignedId)
            {
                mapper.AfterMapClass += (modelInspector, type, classCustomizer) => 
                    classCustomizer.Id(map =>
                                           {
                                               map.Generator(NHibernate.Mapping.ByCode.Generators.Assigned);
                                               map.Length(1000000000);
                                           });
            }

            using (new SpeedProfiler("NHibernateUtils.createConfiguration() - Loading types"))
            {
                foreach (Assembly asm in assemblies)
                {
                    // Candidate types from MigrationTypes are filtered down to mapping classes and
                    // then registered with the mapper.
                    List<Type> mappingTypes = new MigrationTypes(asm).MigrationTypeCandidates.Filter(isMappingType);
                    mapper.AddMappings(mappingTypes);
                }
                List<Type> additionalMappingTypes = types.Filter(isMappingType);
                mapper.AddMappings(additionalMappingTypes);
            }

            using (new SpeedProfiler("NHibernateUtils.createConfiguration() - Compiling and Generating configuration"))
            {
                // Compiles only the entities registered through AddMappings above.
                return createConfiguration(mapper.CompileMappingForAllExplicitlyAddedEntities(), dbType, tablePrefix);
            }
        }

        /// <summary>
        /// Sums the string hash codes of each assembly's full name and each type's
        /// assembly-qualified name. The sum does not depend on order, so swapping two types gives
        /// the same value; hashes 5 and -3 give 2. Under default unchecked arithmetic, overflow
        /// wraps instead of throwing.
        /// </summary>
        private static int getLastSchemaHash(Assembly[] assemblies, Type[] types)
        {
            int hash_code = 0;
            (assemblies ?? new Assembly[0]).Foreach(asm => hash_code += asm.FullName.GetHashCode());
            (types ?? new Type[0]).Foreach(type => hash_code += type.AssemblyQualifiedName.GetHashCode());
            return hash_code;
        }

        /// <summary>
        /// Sets the dialect before the mapping is added. When a prefix is given, it is put in front
        /// of every class table and collection table name, so prefix "t_" with table "user" gives
        /// "t_user".
        /// </summary>
        private static Configuration createConfiguration(HbmMapping hbmMapping, NHDBType dbType, string tablePrefix = null)
        {
            Devel.LogInfo("Creating database configuration...");

            Configuration configuration;
            using (new SpeedProfiler("NHibernateUtils.createConfiguration() - creating free configuration"))
            {
                configuration = GetFreeConfigurationFromPool();
            }

            Devel.LogInfo("Preparing database access configuration...");
            using (new SpeedProfiler("NHibernateUtils.createConfiguration() - adds mapping"))
            {
                configuration.DataBaseIntegration(c => SetDatabaseDialect(c, dbType));
                configuration.AddMapping(hbmMapping);

                Devel.LogInfo("Preparing database access configuration...");

                if (!string.IsNullOrEmpty(tablePrefix))
                {
                    foreach (PersistentClass persistentClass in configuration.ClassMappings)
                    {
                        // Renaming happens after AddMapping because the table objects exist only
                        // once the mapping has been added.
                        persistentClass.Table.Name = tablePrefix + persistentClass.Table.Name;
                    }

                    foreach (NHibernate.Mapping.Collection collection in configuration.CollectionMappings)
                    {
                        collection.CollectionTable.Name = tablePrefix + collection.CollectionTable.Name;
                    }
                }

                Devel.LogInfo("Database access configuration...");
            }

            return configuration;
        }

        /// <summary>
        /// A type counts as a mapping only when it is not marked Obsolete and its direct base type
        /// is a constructed ClassMapping&lt;&gt; or ComponentMapping&lt;&gt;. Deeper inheritance
        /// chains and non-generic bases give false. Any exception raised while inspecting the type
        /// also gives false.
        /// </summary>
        private static bool isMappingType(Type type)
        {
            try
            {
                // exclude obsolete classes
                if (Attribute.GetCustomAttribute(type, typeof (ObsoleteAttribute)) != null)
                    return false;

                // exclude non-generic classes
                Type baseType = type.BaseType;
                // Having generic arguments means the base is a constructed generic type, so
                // GetGenericTypeDefinition can return its open form for the comparison.
                if ((baseType != null) && (baseType.GetGenericArguments().Length > 0))
                {
                    Type genericType = baseType.GetGenericTypeDefinition();
                    return (genericType == CLASS_MAPPING_GENERIC_TYPE) || (genericType == COMPONENT_MAPPING_GENERIC_TYPE);
                }
            }
            catch (Exception)
            {
                // This can cause exceptions in some cases, but we can
                // recover from this, so let's just swallow our little secret
            }

            return false;
        }

        /// <summary>
        /// Maps a dictionary property to its own eager table, named from the class name and
        /// propertyName in lower case; class Player with "Scores" gives "player_scores". Cascade
        /// All with DeleteOrphans removes entries dropped from the dictionary. Keys go to a
        /// MemberKey column of length 450. Values that isCustomType accepts become many-to-many,
        /// and the others go to a MemberValue column.
        /// </summary>
        public static void MapDictionary<TClass, TKey, TValue>(this ClassMapping<TClass> classMapping, 
            Expression<Func<TClass, IDictionary<TKey, TValue>>> dictMapping, string propertyName) 
            where TClass : class
        {
            classMapping.Map(dictMapping,
                        mapping =>
                            {
                                mapping.Table(string.Format("{0}_{1}", typeof (TClass).Name, propertyName).ToLower());
                                mapping.Cascade(Cascade.All | Cascade.DeleteOrphans);
                                mapping.Lazy(CollectionLazy.NoLazy);
                            },
                        mapping =>
                            {
                                mapping.Element(elem =>
                                                    {
                                                        elem.Column("MemberKey");
                                                        elem.Length(MaxStringLengthForIndexedColumn);
                                                    });
                            },
                        mapping =>
                            {
                                Type valueType = typeof (TValue);
                                // Type.GetTypeFromHandle on valueType.TypeHandle gives back
                                // valueType itself.
                                if (isCustomType(Type.GetTypeFromHandle(valueType.TypeHandle)))
                                    mapping.ManyToMany();
                                else
                                mapping.Element(
                                    elem =>
                                        {
                                            elem.Length(1000000000);
                                            elem.Column("MemberValue");
                                        });
                            });
        }

        /// <summary>
        /// Maps an enumerable property as a bag, using the same table naming, cascade and eager
        /// loading as MapDictionary. Items that isCustomType accepts become many-to-many. Other
        /// items become elements with length 1000000000 and the default column name.
        /// </summary>
        public static void MapBag<TClass, TItem>(this ClassMapping<TClass> classMapping, Expression<Func<TClass, IEnumerable<TItem>>> expression, string propertyName) where TClass : class
        {
            classMapping.Bag
                (expression,
                 map =>
                 {
                     map.Table(string.Format("{0}_{1}", typeof (TClass).Name, propertyName).ToLower());
                     map.Cascade(Cascade.All | Cascade.DeleteOrphans);
                     map.Lazy(CollectionLazy.NoLazy);
                 },
                 action =>
                     {
                         Type valueType = typeof(TItem);
                         if (isCustomType(valueType))
                             action.ManyToMany();
                         else
                         action.Element(map => 
                                            {
                                                map.Length(1000000000);
                                            });
                     });
        }

        /// <summary>
        /// Value types, which include enums and structs, and string are treated as plain column
        /// values. Every other type, including arrays and interfaces, is treated as a mapped
        /// entity.
        /// </summary>
        private static bool isCustomType(Type type)
        {
            if (type.IsValueType)
                return false;
            if (type == typeof (string))
                return false;
            return true;
        }

        /// <summary>
        /// SQLite and InMemory share SQLiteDialect and turn off SQL console logging. Any value
        /// without a case throws ArgumentOutOfRangeException.
        /// </summary>
        public static void SetDatabaseDialect(this IDbIntegrationConfigurationProperties dbConfiguration, NHDBType dbType)
        {
            switch (dbType)
            {
                case NHDBType.SQLite:
                case NHDBType.InMemory:
                    dbConfiguration.Dialect<SQLiteDialect>();
                    dbConfiguration.LogSqlInConsole = false;
                    break;
                case NHDBType.MSSQL:
                    dbConfiguration.Dialect<MsSql2008Dialect>();
                    break;
                case NHDBType.MySQL:
                    dbConfiguration.Dialect<MySQLDialect>();
                    break;
                case NHDBType.Postgres:
                    dbConfiguration.Dialect<PostgreSQL82Dialect>();
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the full type name of the ADO.NET connection class for the database. InMemory
        /// and any other value without a case throw.
        /// </summary>
        public static string GetDBConnectionType(NHDBType dbType)
        {
            switch (dbType)
            {
                case NHDBType.SQLite:
                    return typeof (SQLiteConnection).FullName;
                case NHDBType.Postgres:
                    return typeof (NpgsqlConnection).FullName;
                case NHDBType.MySQL:
                    return typeof (MySqlConnection).FullName;
                case NHDBType.MSSQL:
                    return typeof (System.Data.SqlClient.SqlConnection).FullName;
                default:
                    throw new ArgumentOutOfRangeException("dbType");
            }
        }

        /// <summary>
        /// Translates to the migration library's engine type. MySQL and InMemory have no case here
        /// and throw.
        /// </summary>
        public static DatabaseEngineType GetDatabaseEngineType(NHDBType databaseType)
        {
            switch (databaseType)
            {
                case NHDBType.SQLite:
                    return DatabaseEngineType.ManagedSQLite;
                case NHDBType.Postgres:
                    return DatabaseEngineType.ManagedPostgres911;
                case NHDBType.MSSQL:
                    return DatabaseEngineType.MsSql;
                default:
                    throw new ArgumentOutOfRangeException("databaseType");
            }
        }

        public static void AddPropertyEq(ICriteria criteria, string prop1, string prop2, IEnumerable<string> eqProperties)
        {
            addPropEqHelper(criteria, prop1, prop2, eqProperties, false);
        }

        public static void AddPropertyNotEq(ICriteria criteria, string prop1, string prop2, IEnumerable<string> eqProperties)
        {
            addPropEqHelper(criteria, prop1, prop2, eqProperties, true);
        }

        /// <summary>
        /// Aliases each association under its own name, then ANDs one EqProperty per listed
        /// property. With prop1 "a", prop2 "b" and properties x and y, this gives a.x = b.x AND a.y
        /// = b.y. The negated form wraps the whole conjunction, so it matches when any property
        /// differs. An empty list still adds both aliases but no restriction.
        /// </summary>
        private static void addPropEqHelper(ICriteria criteria, string prop1, string prop2, IEnumerable<string> eqProperties, bool notEquality)
        {
            criteria.CreateAlias(prop1, prop1);
            criteria.CreateAlias(prop2, prop2);

            AbstractCriterion eqConditions = null;
            foreach (string eqProperty in eqProperties)
            {
                AbstractCriterion eqCondition = Restrictions.EqProperty(prop1 + "." + eqProperty, prop2 + "." + eqProperty);
                if (eqConditions == null)
                {
                    eqConditions = eqCondition;
                }
                else
                {
                    eqConditions = Restrictions.And(eqConditions, eqCondition);
                }
            }
            if (eqConditions != null)
            {
                criteria.Add(notEquality ? Restrictions.Not(eqConditions) : eqConditions);
            }
        }

        /// <summary>
        /// Maps each property name to the name of its first column, covering all properties plus
        /// the identifier. A composite id adds its component properties, and a simple id adds the
        /// id property. Properties whose first selectable is not a Column, such as a formula, are
        /// left out.
        /// </summary>
        public static Dictionary<string, string> GetColumnPerProperty(PersistentClass persistentClass)
        {
            HashSet<Property> properties = new HashSet<Property>(persistentClass.PropertyClosureIterator);

            Component cidMapper   = persistentClass.Identifier as Component;
            Property  cidProperty = persistentClass.IdentifierProperty;

            if (cidMapper != null)
            {
                properties.UnionWith(cidMapper.PropertyIterator);
            }
            else if (cidProperty != null)
            {
                properties.Add(cidProperty);
            }

            return properties
                .Filter(p => p.Value.ColumnIterator.First() is NHibernate.Mapping.Column)
                .ConvertToDictionary(p => p.Name, p => ((NHibernate.Mapping.Column) p.Value.ColumnIterator.First()).Text);
        }

        public static void ClearTable<T>(ISession session)
        {
            ClearTable(session, typeof(T));
        }

        /// <summary>
        /// Issues an HQL "from Name" delete for each type, using the short class name, so it relies
        /// on the entity being mapped under that name. A null or empty argument does nothing.
        /// </summary>
        public static void ClearTable(ISession session, params Type[] type)
        {
            type = type ?? new Type[0];
            if (type.Length == 0)
                return;

            foreach (string table in type.Select(t => t.Name))
            {
                session.Delete(string.Format("from {0}", table));
            }
        }

        /// <summary>
        /// Merges the dialect's default properties with the configuration's properties, letting the
        /// configuration win, and opens a connection to read the database metadata. It compares the
        /// current scheme against an empty previous scheme, saves a snapshot, generates migration
        /// files and finally builds the update script from the metadata before releasing the
        /// connection.
        /// </summary>
        public static void GenerateFluentMigrations(Configuration configuration)
        {
            var dialect = Dialect.GetDialect(configuration.Properties);
            var cfgProperties = new Dictionary<string, string>(dialect.DefaultProperties);            
            foreach (KeyValuePair<string, string> de in configuration.Properties)
            {
                cfgProperties[de.Key] = de.Value;
            }

            var connectionHelper = new ManagedProviderConnectionHelper(cfgProperties);
            connectionHelper.Prepare();
            var metaData = new DatabaseMetadata(connectionHelper.Connection, dialect);
            
            var currentDirectory = Directory.GetCurrentDirectory();
            // The working directory is switched to the local user data path only around the
            // snapshot calls. It is restored before the migration files are generated.
            Directory.SetCurrentDirectory(Utilities.GetLocalUserDataPath());

            MigrationGenerator migrationGenerator = new MigrationGenerator(configuration, Encoding.UTF8);
            MigrationScheme previousScheme = new MigrationScheme();
            MigrationScheme currentScheme = migrationGenerator.CurrentScheme;
            var diffFound = migrationGenerator.CompareScheme(previousScheme, currentScheme);
            migrationGenerator.Snapshot();
            migrationGenerator.SaveSnapshot();
            Directory.SetCurrentDirectory(currentDirectory);
            migrationGenerator.GenerateMigrationFiles();

            configuration.GenerateSchemaUpdateScript(dialect, metaData);
            connectionHelper.Release();
        }
    }
}
