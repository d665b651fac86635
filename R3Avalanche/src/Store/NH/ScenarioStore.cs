/*
 * Stores and retrieves training scenarios: one database row per scenario version holds the
 * descriptive details, while each version's structure and assessment guide are serialized to files
 * and moved through a storage service. Reads either project a fixed list of columns and rebuild
 * ScenarioDetails by position, or load whole rows and convert them with ExtractScenarioDetails.
 * Writes copy ScenarioDetails onto a db_scenario row inside one session and transaction, upload
 * structure and assessment, and then refresh the content usage records for that version before
 * committing. A snapshot table supplies details for old scenarios that have no regular row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using NHibernate;
using NHibernate.Criterion;
using R3.Avalanche.Client;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Newtonsoft.Json.Linq;

namespace R3.Avalanche.Store.NH
{
    public class ScenarioStore : IScenarioStore, IAvailabilityTestable
    {
        /// <summary>
        /// Column names projected by enquireScenarioDetails and consumed by
        /// ConvertToScenarioDetailsWithStaticSpec. The two match values by array index, so entries
        /// may be reordered, added or removed only as long as both sides keep using this same
        /// array.
        /// </summary>
        public static readonly string[] ScenarioDetailsNhibernateProperties = new[]
        {
            "scenarioid",
            "vernumber",
            "active",
            "category",
            "frameworkid",
            "created",
            "creator",
            "description",
            "exerciseaim",
            "exerciseobjectives",
            "exercisescope",
            "features",
            "groupmode",
            "hiddendesc",
            "imagedata",
            "locked",
            "name",
            "playersettings",
            "scenariotype",
            "sharingenabled",
            "starttime",
            "startupscript",
            "verdate",
            "versynopsis",
            "latestversion",
            "duration",
            "lastmodifiedtime",
            "source",
            "scenariouniqueid",
            "versionuniqueid",
            "customdata"
        };

        /// <summary>
        /// Passed to ScenarioUtils.GetAllUsedContentIds when content usage is refreshed.
        /// </summary>
        private readonly ILifetimeScope _lifetimeScope;
        /// <summary>
        /// Not readonly so SwitchToDatabase can replace it; later sessions open against the new
        /// factory.
        /// </summary>
        private ISessionFactory _serverDatabaseSessionFactory;
        /// <summary>
        /// Built from the factory given to the constructor; SwitchToDatabase does not rebuild it.
        /// </summary>
        private readonly ContentUsageStore _contentUsageStore;

        /// <summary>
        /// Null after the parameterless constructor; in that case downloads return default values
        /// and uploads throw FilerServiceException.
        /// </summary>
        private readonly IStorageServiceWCF _storageService;
        private readonly ITransferCapability _transferCapability;
        /// <summary>
        /// Built from the constructor's factory and handed to the usage store when sync info is
        /// computed.
        /// </summary>
        private readonly FileStore<db_content> _contentStorage;

        /// <summary>
        /// Leaves every field null, including the session factory and the storage service.
        /// </summary>
        public ScenarioStore()
        {
        }

        public ScenarioStore(
            ILifetimeScope lifetimeScope,
            ISessionFactory serverDatabaseSessionFactory,
            IStorageServiceWCF storageService,
            ITransferCapability transferCapability)
        {
            _lifetimeScope = lifetimeScope;
            _serverDatabaseSessionFactory = serverDatabaseSessionFactory;
            _contentUsageStore = new ContentUsageStore(serverDatabaseSessionFactory);
            _storageService = storageService;
            _transferCapability = transferCapability;
            _contentStorage = new FileStore<db_content>(serverDatabaseSessionFactory);
        }

        /// <summary>
        /// Only the session factory is swapped; the usage store and content file store keep the
        /// factory they were created with.
        /// </summary>
        public void SwitchToDatabase(ISessionFactory serverDatabaseSessionFactory)
        {
            _serverDatabaseSessionFactory = serverDatabaseSessionFactory;
        }

        public void TestAvailability()
        {
        }

        #region helper methods for database objects

        /// <summary>
        /// Uses the same column projection as the list queries and returns the first row that
        /// matches both id and version, or null when none matches.
        /// </summary>
        private ScenarioDetails getScenarioDetailsFromDatabase(ISession session, int scenarioId, int scenarioVersion)
        {
            var criteria = session.CreateCriteria<db_scenario>();
            criteria.Add(Restrictions.Eq("scenarioid", scenarioId));
            criteria.Add(Restrictions.Eq("vernumber", scenarioVersion));
            var matches = enquireScenarioDetails(criteria);

            if (matches.Count > 0)
            {
                return matches[0];
            }
            return null;
        }

        /// <summary>
        /// Loads by composite key, so a probe db_scenario carrying only the id and version number
        /// is passed as the identifier.
        /// </summary>
        private db_scenario getDatabaseScenario(ISession session, int scenarioId, int scenarioVer)
        {
            return session.Get<db_scenario>(new db_scenario {scenarioid = scenarioId, vernumber = scenarioVer});
        }

        private db_scenario getDatabaseScenario(ISession session, ScenarioKey key)
        {
            return getDatabaseScenario(session, key.ScenarioId, key.VersionNumber);
        }

        #endregion

        #region IScenarioDatabase methods

        /// <summary>
        /// Counts distinct scenario ids, not rows: scenario 1 with versions 1 and 2 plus scenario 2
        /// with version 1 gives 2.
        /// </summary>
        public int GetScenarioCount()
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            {
                var criteria = session.CreateCriteria<db_scenario>();
                criteria.SetProjection(Projections.CountDistinct("scenarioid"));

                return criteria.UniqueResult<int>();
            }
        }

        /// <summary>
        /// Each condition left at Unknown adds no restriction; True or False becomes an equality
        /// test on the matching boolean column.
        /// </summary>
        public ScenarioDetails[] GetScenarioList(BoolCondition activeCondition, BoolCondition lockedCondition, BoolCondition groupModeCondition, bool latestVersionOnly)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            {
                var criteria = session.CreateCriteria<db_scenario>();

                if (activeCondition != BoolCondition.Unknown)
                {
                    var active = (activeCondition == BoolCondition.True);
                    criteria.Add(Restrictions.Eq("active", active));
                }

                if (lockedCondition != BoolCondition.Unknown)
                {
                    var locked = (lockedCondition == BoolCondition.True);
                    criteria.Add(Restrictions.Eq("locked", locked));
                }

                if (groupModeCondition != BoolCondition.Unknown)
                {
                    var enabled = (groupModeCondition == BoolCondition.True);
                    criteria.Add(Restrictions.Eq("groupmode", enabled));
                }
                
            var dbscenarios = enquireScenarioDetails(criteria);

                // The latest-version filter runs in memory after the query and keeps rows whose
                // stored latestversion equals their own version number.
                if (latestVersionOnly)
                {
                    dbscenarios = dbscenarios.Filter(sc => sc.LatestVersion == sc.VersionNumber);
                }

                return dbscenarios.ToArray();
            }
        }

        /// <summary>
        /// Projects only the columns in ScenarioDetailsNhibernateProperties, each aliased with its
        /// own name, so every result row is an object array in that same order.
        /// </summary>
        private static IList<ScenarioDetails> enquireScenarioDetails(ICriteria criteria)
        {
            var proj = Projections.ProjectionList();
            foreach (var propertyName in ScenarioDetailsNhibernateProperties)
            {
                proj.Add(Projections.Property(propertyName), propertyName);
            }

            criteria.SetProjection(proj);
            // Asks the driver to fetch as many rows as possible per round trip.
            criteria.SetFetchSize(int.MaxValue);
            var list = criteria.List();
            var result = new List<ScenarioDetails>();
            // A row whose conversion throws becomes a null entry here, since
            // ExtractScenarioDetails logs the error and returns null.
            foreach (object[] objects in list)
            {
                var scenario = ConvertToScenarioDetailsWithStaticSpec(ScenarioDetailsNhibernateProperties, objects);
                result.Add(scenario);
            }

            return result;
             
        }

        /// <summary>
        /// Pairs spec[i] with paramValue[i] by position, so paramValue needs at least spec.Length
        /// entries. The values are loaded into a temporary db_scenario and converted with the same
        /// logic used for fully loaded rows.
        /// </summary>
        public static ScenarioDetails ConvertToScenarioDetailsWithStaticSpec(string[] spec, object[] paramValue)
        {
            var paramValues = new Dictionary<string, object>();
            for (int i = 0; i < spec.Length; i++)
            {
                paramValues[spec[i]] = paramValue[i];
            }

            // Each property is read by name, so a column absent from spec yields its type's
            // default value instead of failing.
            var sc = new db_scenario
            {
                scenarioid = getParamValue<int>(paramValues, "scenarioid"),
                vernumber = getParamValue<int>(paramValues, "vernumber"),
                active = getParamValue<bool>(paramValues, "active"),
                category = getParamValue<string>(paramValues, "category"),
                frameworkid = getParamValue<string>(paramValues, "frameworkid"),
                created = getParamValue<double>(paramValues, "created"),
                creator = getParamValue<string>(paramValues, "creator"),
                description = getParamValue<string>(paramValues, "description"),
                exerciseaim = getParamValue<string>(paramValues, "exerciseaim"),
                exerciseobjectives = getParamValue<string>(paramValues, "exerciseobjectives"),
                exercisescope = getParamValue<string>(paramValues, "exercisescope"),
                features = getParamValue<string>(paramValues, "features"),
                groupmode = getParamValue<bool>(paramValues, "groupmode"),
                hiddendesc = getParamValue<string>(paramValues, "hiddendesc"),
                imagedata = getParamValue<byte[]>(paramValues, "imagedata"),
                locked = getParamValue<bool>(paramValues, "locked"),
                name = getParamValue<string>(paramValues, "name"),
                playersettings = getParamValue<string>(paramValues, "playersettings"),
                scenariotype = getParamValue<short>(paramValues, "scenariotype"),
                sharingenabled = getParamValue<bool>(paramValues, "sharingenabled"),
                starttime = getParamValue<double>(paramValues, "starttime"),
                startupscript = getParamValue<string>(paramValues, "startupscript"),
                verdate = getParamValue<double>(paramValues, "verdate"),
                versynopsis = getParamValue<string>(paramValues, "versynopsis"),
                latestversion = getParamValue<int>(paramValues, "latestversion"),
                duration = getParamValue<double>(paramValues, "duration"),
                lastmodifiedtime = getParamValue<double>(paramValues, "lastmodifiedtime"),
                source = getParamValue<ScenarioSourceType>(paramValues, "source"),
                scenariouniqueid = getParamValue<Guid>(paramValues, "scenariouniqueid"),
                versionuniqueid = getParamValue<Guid>(paramValues, "versionuniqueid"),
                customdata = getParamValue<string>(paramValues, "customdata")
            };

            // Returns null when deserializing the stored text fails.
            return ExtractScenarioDetails(sc);
            
            
        }

        /// <summary>
        /// Yields default(T) for a missing key or a database NULL; otherwise the value is unboxed,
        /// which throws InvalidCastException unless the boxed type is exactly T.
        /// </summary>
        private static T getParamValue<T>(Dictionary<string, object> paramValues, string paramName)
        {
            object value;
            if (paramValues.TryGetValue(paramName, out value))
            {
                var val = paramValues[paramName];
                if (val is DBNull)
                {
                    return default(T);
                }

                return (T) val;
            }

            return default(T);
        }

        /// <summary>
        /// Returns the highest version number stored for the scenario, or null when the scenario
        /// has no rows.
        /// </summary>
        public int? GetLatestVersionNumber(int scenarioId)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            {
                var criteria = session.CreateCriteria<db_scenario>();
                
                criteria.Add(Restrictions.Eq("scenarioid", scenarioId));
                criteria.SetProjection(Projections.Max("vernumber"));

                return criteria.UniqueResult<int?>();
            }
        }

        /// <summary>
        /// Writes only the details columns; the structure and assessment files are left untouched.
        /// </summary>
        public void UpdateScenarioDetails(ScenarioDetails scenarioDetails)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            using (var trans = session.BeginTransaction())
            {
                // The row is loaded through the session, so it is tracked and the Update call
                // below persists the copied values on commit.
                var dbscenario = getDatabaseScenario(session, scenarioDetails.Id, scenarioDetails.VersionNumber);
                CopyScenarioDetailsToDBScenario(scenarioDetails, dbscenario);
                session.Update(dbscenario);
                
                // With a null structure, refreshUsedContentRelatedToScenario only adds the content
                // ids found in the details and keeps the existing usage records.
                refreshUsedContentRelatedToScenario(session, dbscenario, null);

                trans.Commit();
                
            }
        }

        /// <summary>
        /// Replaces the details, the uploaded structure and assessment files and the full content
        /// usage list of one version, all before the commit.
        /// </summary>
        public void UpdateScenario(ScenarioKey key, Scenario scenario)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            using (var trans = session.BeginTransaction())
            {
                var dbscenario = getDatabaseScenario(session, key);

                // Also uploads the structure and assessment and issues a new version unique id.
                updateDatabaseScenario(dbscenario, scenario);
                
                // Passing the structure makes the usage refresh replace every usage record of this
                // version instead of appending to them.
                refreshUsedContentRelatedToScenario(session, dbscenario, scenario.Structure);

                session.Update(dbscenario);

                trans.Commit();
            }
        }

        /// <summary>
        /// Writes the main timeline's duration back into scenario.Details, so the caller's object
        /// is changed too. For example, a main region lasting 90 seconds stores 90.0 in the
        /// duration column.
        /// </summary>
        private void updateDatabaseScenario(db_scenario dbscenario, Scenario scenario)
        {
            var dur = scenario.Structure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME).Duration;
            scenario.Details.Duration = TimeSpan.FromSeconds(dur);

            CopyScenarioDetailsToDBScenario(scenario.Details, dbscenario);
            // Uploads go to locations derived from the details' ScenarioKey, so the id must
            // already be final when this runs.
            updateScenarioData(scenario.Details.ScenarioKey, scenario.Structure, scenario.Assessment);

            // Set after the copy so it overrides the VersionUniqueId that
            // CopyScenarioDetailsToDBScenario took from the details.
            dbscenario.versionuniqueid = Guid.NewGuid();
            dbscenario.lastmodifiedtime = DateTime.UtcNow.ToOADate();
        }

        /// <summary>
        /// Dates are stored as OLE Automation doubles, where 0.0 is midnight 30 December 1899 and
        /// each whole unit is one day. Object-valued details are stored as SerializeUtils text, and
        /// custom data as its JSON string or null.
        /// </summary>
        public static void CopyScenarioDetailsToDBScenario(ScenarioDetails scenarioDetails, db_scenario scenario)
        {
            scenario.scenarioid = scenarioDetails.Id;
            scenario.scenariouniqueid = scenarioDetails.ScenarioUniqueId;
            scenario.versionuniqueid = scenarioDetails.VersionUniqueId;

            scenario.name = scenarioDetails.Name;
            scenario.category = scenarioDetails.Category;
            scenario.frameworkid = scenarioDetails.FrameworkId;
            scenario.vernumber = scenarioDetails.VersionNumber;
            scenario.versynopsis = scenarioDetails.VersionSynopsis;
            scenario.verdate = scenarioDetails.VersionDate.ToOADate();
            scenario.creator = scenarioDetails.Creator;
            scenario.created = scenarioDetails.DateCreated.ToOADate();
            scenario.description = scenarioDetails.Description;
            scenario.hiddendesc = scenarioDetails.HiddenDescription;
            scenario.starttime = scenarioDetails.StartTime.ToOADate();
            scenario.features = SerializeUtils.ToText(scenarioDetails.Features);
            scenario.startupscript = SerializeUtils.ToText(scenarioDetails.Script);
            scenario.imagedata = scenarioDetails.ImageData;
            scenario.active = scenarioDetails.Active;
            scenario.locked = scenarioDetails.Locked;
            scenario.groupmode = scenarioDetails.GroupMode;
            scenario.scenariotype = (short) scenarioDetails.ScenarioType;
            scenario.exerciseobjectives = scenarioDetails.ExerciseObjectives;
            scenario.exerciseaim = scenarioDetails.ExerciseAim;
            scenario.exercisescope = scenarioDetails.ExerciseScope;
            scenario.playersettings = SerializeUtils.ToText(scenarioDetails.PlayerSettings);
            scenario.sharingenabled = scenarioDetails.SharingEnabled;
            scenario.duration = scenarioDetails.Duration.TotalSeconds;
            // Always set to the current UTC time rather than taken from the details.
            scenario.lastmodifiedtime = DateTime.UtcNow.ToOADate();
            scenario.customdata = scenarioDetails.CustomData != null ? scenarioDetails.CustomData.ToString() : null;
        }

        /// <summary>
        /// Reverses CopyScenarioDetailsToDBScenario. Any exception from date conversion,
        /// deserialization or JSON parsing is logged and turned into a null result, so callers must
        /// expect null.
        /// </summary>
        public static ScenarioDetails ExtractScenarioDetails(db_scenario sc)
        {
            try
            {
                DateTime ver = DateTime.FromOADate(sc.verdate);
                DateTime cre = DateTime.FromOADate(sc.created);
                // A stored start time of 0.0 means no start time was set, not the OLE base date.
                DateTime start = (sc.starttime == 0.0) ? ScenarioDetails.NO_START_TIME_VALUE : DateTime.FromOADate(sc.starttime);
                var scFeatures = (ScenarioFeatures)SerializeUtils.FromText(sc.features);
                var scScript = (SimulationScript)SerializeUtils.FromText(sc.startupscript);
                var scenType = (ScenarioType) sc.scenariotype;
                var settings = (PlayerSettings)SerializeUtils.FromText(sc.playersettings);
                // A null custom data column gives an empty JObject, so the result never carries
                // null custom data.
                var custom = sc.customdata != null ? JObject.Parse(sc.customdata) : new JObject();

                var result = new ScenarioDetails(sc.scenarioid, sc.name, sc.category, sc.frameworkid, sc.vernumber,
                    sc.versynopsis, ver, sc.creator, cre, sc.description,
                    sc.hiddendesc, start, scFeatures, scScript, sc.imagedata, sc.active, sc.locked, sc.groupmode,
                    scenType, sc.exerciseobjectives, sc.exerciseaim, sc.exercisescope, settings, custom)
                {
                    LatestVersion = sc.latestversion,
                    SharingEnabled = sc.sharingenabled,
                    Duration = TimeSpan.FromSeconds(sc.duration),
                    LastModifiedTime = DateTime.FromOADate(sc.lastmodifiedtime),
                    Source = sc.source,
                    ScenarioUniqueId = sc.scenariouniqueid,
                    VersionUniqueId = sc.versionuniqueid,
                };
                // Runs on every details object read from a regular row; the snapshot path does not
                // call it.
                result.ApplyMigrations();

                return result;
            }
            catch (Exception exc)
            {
                Devel.CriticalWriteException("Error extracting scenario details from serialized format", exc);
            }

            return null;
        }

        /// <summary>
        /// Both objects are written to separate storage locations derived from the same key; an
        /// upload failure throws and stops the remaining steps.
        /// </summary>
        private void updateScenarioData(ScenarioKey scenarioKey, ScenarioStructure scenStructure,
                                               AssessmentGuide guide)
        {
            ContentFileStorageLocation structure_location = ScenarioUtils.GetStructureLocation(scenarioKey);
            saveObjectToStorage(structure_location, scenStructure);

            ContentFileStorageLocation assess_location = ScenarioUtils.GetAssessmentLocation(scenarioKey);
            saveObjectToStorage(assess_location, guide);
        }

        /// <summary>
        /// Creates the first row of a scenario version and returns the id it was stored under.
        /// </summary>
        public int AddNewScenario(ScenarioDetails newDetails, ScenarioStructure newStructure,
                                         AssessmentGuide newAssessGuide)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            using (var trans = session.BeginTransaction())
            {
                // A negative id asks for a new one, taken as the current maximum scenario id plus
                // one.
                if (newDetails.Id < 0)
                {
                    newDetails.Id = getNewScenarioId(session);
                }
                var dbscenario = new db_scenario();

                var scenario = new Scenario(newDetails, newStructure, newAssessGuide);
                // The structure and assessment upload happens here, before the row is saved, using
                // the id assigned just above.
                updateDatabaseScenario(dbscenario, scenario);

                // need to do these too, updateDatabaseScenario is used for updating already existing scenario which does not need the following.
                dbscenario.scenarioid = newDetails.Id;
                // The version number comes from newDetails, so a caller adding a version to an
                // existing scenario sets both id and version in advance.
                dbscenario.vernumber = newDetails.VersionNumber;
                dbscenario.scenariouniqueid = newDetails.ScenarioUniqueId;
                // Replaces the fresh GUID generated in updateDatabaseScenario with the one carried
                // by newDetails.
                dbscenario.versionuniqueid = newDetails.VersionUniqueId;

                session.Save(dbscenario);
                // Runs after Save so the usage records can refer to the newly saved row.
                refreshUsedContentRelatedToScenario(session, dbscenario, scenario.Structure);

                trans.Commit();

                return dbscenario.scenarioid;
            }
        }

        /// <summary>
        /// With a highest stored id of 41 this returns 42; the read happens inside the caller's
        /// session and transaction.
        /// </summary>
        private static int getNewScenarioId(ISession session)
        {
            var criteria = session.CreateCriteria<db_scenario>();
            criteria.SetProjection(Projections.Max("scenarioid"));
            return criteria.UniqueResult<int>() + 1;
        }

        /// <summary>
        /// Removes one version's row and its content usage records; the structure and assessment
        /// files are not touched.
        /// </summary>
        public void DeleteScenarioVersion(ScenarioKey scenarioKey)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            using (var trans = session.BeginTransaction())
            {
                var dbscenario = getDatabaseScenario(session, scenarioKey);
                // When no row matches, nothing is deleted and the transaction ends without a
                // commit.
                if (dbscenario != null) 
                {

                    // remove the usage entries related to the scenario
                    _contentUsageStore.DeleteContentUsageForScenario(session, dbscenario);
                    
                    // delete scenario last
                    session.Delete(dbscenario);
                    // Usage records are deleted before the scenario row, and both changes commit
                    // together.
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Returns each distinct category value stored across all versions.
        /// </summary>
        public string[] GetCategoryList()
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            {
                var criteria = session.CreateCriteria<db_scenario>();

                criteria.SetProjection(Projections.Distinct(Projections.Property("category")));
                
                return criteria.List<string>().ToArray();
            }
        }

        /// <summary>
        /// Version numbers come back in whatever order the database returns them.
        /// </summary>
        public int[] GetVersionNumbersOfScenario(int scenarioId)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            {
                var criteria = session.CreateCriteria<db_scenario>();
                criteria.Add(Restrictions.Eq("scenarioid", scenarioId));
                criteria.SetProjection(Projections.Distinct(Projections.Property("vernumber")));

                return criteria.List<int>().ToArray();
            }
        }

        public ScenarioDetails GetScenarioDetails(ScenarioKey scenarioKey)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            {
                return getScenarioDetailsFromDatabase(session, scenarioKey.ScenarioId, scenarioKey.VersionNumber);
            }
        }

        /// <summary>
        /// Details come from the database and the structure from file storage; no assessment guide
        /// is fetched.
        /// </summary>
        public void GetScenarioDataForPlaying(ScenarioKey scenarioKey, out ScenarioDetails scenarioDetails,
                                                     out ScenarioStructure scenarioStructure)
        {
            scenarioDetails = GetScenarioDetails(scenarioKey);
            scenarioStructure = getScenarioStructure(scenarioKey).Value;
        }

        /// <summary>
        /// Both file downloads are set up before either Value is read, and the details query runs
        /// first.
        /// </summary>
        public Scenario GetScenario(ScenarioKey scenarioKey)
        {
            var details = GetScenarioDetails(scenarioKey);
            var scenStructure = getScenarioStructure(scenarioKey);
            var assessGuide = getAssessmentGuide(scenarioKey);

            return new Scenario(details, scenStructure.Value, assessGuide.Value);
        }

        /// <summary>
        /// The lambda captures the storage location and performs the download through
        /// getObjectFromStorage.
        /// </summary>
        private AsyncVariable<ScenarioStructure> getScenarioStructure(ScenarioKey scenarioKey)
        {
            var structure_location = ScenarioUtils.GetStructureLocation(scenarioKey);
            return new AsyncVariable<ScenarioStructure>(() => getObjectFromStorage<ScenarioStructure>(structure_location));
        }

        private AsyncVariable<AssessmentGuide> getAssessmentGuide(ScenarioKey scenarioKey)
        {
            var assessment_location = ScenarioUtils.GetAssessmentLocation(scenarioKey);
            return new AsyncVariable<AssessmentGuide>(() => getObjectFromStorage<AssessmentGuide>(assessment_location));
        }

        // just download a serialized thing.
        private T getObjectFromStorage<T>(ContentFileStorageLocation storageLocation)
        {
            // Without a storage service or transfer capability the object is reported as default,
            // usually null, instead of raising an error.
            if (_storageService == null || _transferCapability == null)
            {
                return default(T);
            }
            
            // A download ticket is requested first; the transfer then runs and StartAndWait blocks
            // until it completes.
            var ticket = _storageService.GetDownloadTicket(storageLocation);
            var details = TransferProviderHub.MainInstance.DownloadFile(_transferCapability, ticket, storageLocation);
            details.StartAndWait();

            var obj = SerializeUtils.FromFile(details.DataFile);

            // The cast throws InvalidCastException if the deserialized object is not a T.
            return (T)obj;
        }

        // just upload a serialized thing.
        private void saveObjectToStorage(ContentFileStorageLocation storageLocation, object objValue)
        {
            // Unlike downloads, a save without storage throws, so write paths fail before the row
            // is committed.
            if (_storageService == null || _transferCapability == null)
            {
                throw new FilerServiceException("Your file could not be saved because the storage service is not available.");
            }
            
            // The object is serialized to a temporary file, and that file is what gets uploaded.
            string tempFile = FileUtils.GetTempFileName();

            SerializeUtils.ToFile(tempFile, objValue);

            var ticket = _storageService.GetUploadTicket(storageLocation);
            var transfer = TransferProviderHub.MainInstance.UploadFile(_transferCapability, tempFile, ticket, storageLocation);
            transfer.StartAndWait();
        }
        #endregion
        #region snapshot- used for old scenario that which no longer exist inside the core, but much to be migrated in order to be used

        /// <summary>
        /// When no snapshot has this id, Get returns null, extraction throws on the first field
        /// access, the error is logged and null is returned.
        /// </summary>
        public ScenarioDetails GetScenarioSnapshot(Guid scenarioSnapshotId)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                db_scenariosnapshot snapshot = session.Get<db_scenariosnapshot>(scenarioSnapshotId);
                return extractScenarioDetailsFromSnapshot(snapshot);
            }
        }

        /// <summary>
        /// Id and version number come from the linked scenario row. Script and image data are
        /// always null and active and locked always true, while LatestVersion is set equal to the
        /// version number so the snapshot reads as the newest version.
        /// </summary>
        private static ScenarioDetails extractScenarioDetailsFromSnapshot(db_scenariosnapshot sc)
        {
            try
            {
                DateTime ver = DateTime.FromOADate(sc.verdate);
                DateTime cre = DateTime.FromOADate(sc.created);
                DateTime start = (sc.starttime == 0.0) ? ScenarioDetails.NO_START_TIME_VALUE : DateTime.FromOADate(sc.starttime);
                var scFeatures = (ScenarioFeatures)SerializeUtils.FromText(sc.features);
                var scenType = (ScenarioType) sc.scenariotype;
                var settings = (PlayerSettings)SerializeUtils.FromText(sc.playersettings);
                var custom = sc.customdata != null ? JObject.Parse(sc.customdata) : new JObject();

                var result = new ScenarioDetails(sc.scenario.scenarioid, sc.name, sc.category, sc.frameworkid, sc.scenario.vernumber,
                    sc.versynopsis, ver, sc.creator, cre, sc.description,
                    sc.hiddendesc, start, scFeatures, null, null, true, true, sc.groupmode,
                    scenType, sc.exerciseobjectives, sc.exerciseaim, sc.exercisescope, settings, custom);
                result.LatestVersion = result.VersionNumber;
                result.Duration = TimeSpan.FromSeconds(sc.duration);
                result.ScenarioUniqueId = sc.scenariouniqueid;
                result.VersionUniqueId = sc.versionuniqueid;

                return result;
            }
            catch (Exception e)
            {
                Devel.CriticalWriteException("Error extracting scenario details from serialized format", e);
            }

            return null;
        }

        /// <summary>
        /// Combines this version's row with the content usage store and the content file store to
        /// build the sync info.
        /// </summary>
        public ContentSynchronizationInfo GetScenarioContentSyncInfo(ScenarioKey scenarioKey)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            {
                using (session.BeginTransaction())
                {
                    var sc = getDatabaseScenario(session, scenarioKey);
                    return _contentUsageStore.GetContentSyncInfo(_contentStorage, session, sc);
                }
            }
        }

        #endregion
        #region extra operations to support list-all-version scenarios UI, operations that don't seem safe to include in the interface.

        /// <summary>
        /// Loads whole rows rather than a projection, and failed conversions show up as null
        /// entries in the array.
        /// </summary>
        public ScenarioDetails[] GetAllVersionScenarioList(int scenarioId)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                var criteria = session.CreateCriteria<db_scenario>();
                criteria.Add(Restrictions.Eq("scenarioid", scenarioId));
                return criteria.List<db_scenario>()
                               .ConvertAll(scenario => ExtractScenarioDetails(scenario))
                               .ToArray();
            }
        }

        /// <summary>
        /// Groups the versions this login created by scenario id and keeps the highest version
        /// number among those rows. If scenario 7 has versions 1 and 2 by this login and version 3
        /// by another, the result holds key (7, 2).
        /// </summary>
        public ScenarioKey[] GetAllLatestScenarioCreatedBy(string userLogin)
        {
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                var criteria = session.CreateCriteria<db_scenario>();
                criteria.Add(Restrictions.Eq("creator", userLogin));
                criteria.SetProjection(Projections.GroupProperty("scenarioid"),
                    Projections.Max("vernumber"));
                var list = criteria.List<object[]>();
                var result = new List<ScenarioKey>();
                foreach (var row in list)
                {
                    // Columns follow the projection order: scenario id first, then the maximum
                    // version number.
                    var scenarioId = (int)row[0];
                    var versionNumber = (int)row[1];
                    result.Add(new ScenarioKey(scenarioId, versionNumber));
                }

                return result.ToArray();

            }

        }

        #endregion

        #region migration
        /// <summary>
        /// only comsume resource in the server, for migration purpose
        /// </summary>
        /// <param name="scenarioKey"></param>
        /// <param name="allUsedContentIds"></param>
        public void RefreshContentUsedOfScenario(ILifetimeScope lifetimeScope, ScenarioKey scenarioKey, string[] allUsedContentIds)
        {          
            // Replaces every usage record of the version with the given ids in one transaction;
            // the lifetimeScope argument is not read.
            using (var session = _serverDatabaseSessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                var sc = getDatabaseScenario(session, scenarioKey);
                // purge and create new relation
                ContentUsageStore.DoFullUpdateContentUsageOfScenario(session, sc, allUsedContentIds);
                transaction.Commit();
            }
            
        }
        /// <summary>
        /// Only consume resource in the server, this step is required to be called whenever the scenarioDetails or scenario is saved
        /// various states are stored in content string or the whole structure of the scenario contains content ids
        /// </summary>
        /// <param name="session"></param>
        /// <param name="dbscenario"></param>
        /// <param name="structure"></param>
        private void refreshUsedContentRelatedToScenario(ISession session, db_scenario dbscenario, ScenarioStructure structure)
        {
            // prepare content only related to scenariodetails.
            ScenarioDetails details = ExtractScenarioDetails(dbscenario);

            // Ids are gathered from the details and, when given, the structure; a null result is
            // replaced by an empty array so the usage calls always receive an array.
            string[] contents = ScenarioUtils.GetAllUsedContentIds(_lifetimeScope, details, structure)
                                ?? new string[0];
            
            // update content based on structure either appended or entirely replaced
            if (structure != null)
            {
                // A structure lists every content id of the version, so the stored list can be
                // fully replaced.
                ContentUsageStore.DoFullUpdateContentUsageOfScenario(session, dbscenario, contents);
            }
            else
            {
                // Details alone may list only part of the content, so usage records are added
                // while existing ones stay.
                ContentUsageStore.AddContentUsageOfScenario(session, dbscenario, contents);
            }
        }
        #endregion
    }
}
