/*
 * Persists simulation sessions through NHibernate. It maps between SessionDetails and db_session
 * rows, and it keeps a scenario snapshot alongside each new session. Each public method opens its
 * own ISession and transaction, does its reads and writes, and commits, so calls share nothing but
 * the session factory. Private helpers such as updateSessionState and the lock helpers work on the
 * caller's ISession and leave committing to it, which lets a lock change and a state change land
 * together. Debrief and assessment locks are kept as text in two columns of the session row,
 * holding the holder's login and the time the lock was taken, and a lock lapses once its timeout
 * passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Store.NH
{
    public class SessionStore : ISessionStore, IAvailabilityTestable
    {
        /// <summary>
        /// Selects which of the two lock columns on db_session a lock operation reads and writes.
        /// Each operation checks only its own column, so one login can hold the debrief lock while
        /// another holds the assessment lock.
        /// </summary>
        private enum LockingType
        {
            Debrief,
            Assess,
        }

        /// <summary>
        /// In-memory view of one lock column: the holder's login and the UTC time at which the lock
        /// was last taken or renewed. Instances are built only by FromData and are written back
        /// with ToData.
        /// </summary>
        private class LockingData
        {
            /// <summary>
            /// Age after which a held lock counts as free even though its holder is still recorded.
            /// </summary>
            private static readonly TimeSpan TimeoutInterval = NetworkConstants.SESSION_LOCKING_TIMEOUT_INTERVAL;

            public DateTime Timestamp { get; set; }
            public string LockHolder { get; set; }

            private LockingData(DateTime timestamp, string lockHolder)
            {
                Timestamp = timestamp;
                LockHolder = lockHolder;
            }

            /// <summary>
            /// A lock is free when no holder is recorded or when its stamp is at least
            /// TimeoutInterval old. If the interval were ten minutes, a lock stamped ten minutes
            /// ago would be free. Lapsing does not clear LockHolder, so a lapsed lock still names
            /// its last holder.
            /// </summary>
            public bool IsFree
            {
                get
                {
                    return string.IsNullOrEmpty(LockHolder) || (DateTime.UtcNow - Timestamp) >= TimeoutInterval;
                }
            }

            /// <summary>
            /// Parses the stored text "holder\ntimestamp". Null, empty, or text that does not split
            /// into exactly two parts yields an empty holder stamped now, which IsFree treats as
            /// free. Holder and timestamp are assigned only after both have parsed, so a bad
            /// timestamp leaves the free defaults rather than a half-read lock.
            /// </summary>
            public static LockingData FromData(string data)
            {
                var timestamp = DateTime.UtcNow;
                var lockHolder = "";

                if (!string.IsNullOrEmpty(data))
                {
                    var chunks = data.Split('\n');
                    if (chunks.Length == 2)
                    {
                        try
                        {
                            var parsedHolder = chunks[0];
                            // ToData writes the number in the writer's culture. A comma, the
                            // decimal separator of a comma decimal culture, is read as the decimal
                            // point, so a lock reads the same under either culture. Other values are
                            // still read in the current culture by the fallback.
                            double oaDate;
                            if (!double.TryParse(chunks[1].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out oaDate))
                                oaDate = double.Parse(chunks[1]);
                            // FromOADate throws for values outside the OLE Automation date range,
                            // and the catch below absorbs that too.
                            var parsedTimestamp = DateTime.FromOADate(oaDate);
                            lockHolder = parsedHolder;
                            timestamp = parsedTimestamp;
                        }
                        catch (Exception ex)
                        {
                            // Just something to protect us against ourselves :)
                            Devel.DebuggerBreak();
                            Devel.CriticalWriteException(ex);
                        }
                    }
                }
                return new LockingData(timestamp, lockHolder);
            }

            public string ToData()
            {
                // Writes the holder, a newline, then the timestamp as an OLE Automation date
                // formatted in the current culture. For example, "user1\n45000.5" is written, or
                // "user1\n45000,5" under a comma decimal culture, and FromData reads both. A null
                // holder is written as empty, so it reads back as free.
                return string.Format("{0}\n{1}", (LockHolder ?? ""), Timestamp.ToOADate());
            }
        }

        /// <summary>
        /// The only state the store keeps. Every public method opens a fresh ISession from it, so
        /// no per-call data lives on the instance.
        /// </summary>
        private readonly ISessionFactory _sessionFactory;

        public SessionStore(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        /// <summary>
        /// Does nothing, so the call succeeds whenever the store exists.
        /// </summary>
        public void TestAvailability()
        {
        }

        /// <summary>
        /// Overwrites every mapped column of an existing session from details except the lock
        /// columns. Modified is stamped with the current UTC time first, so the new stamp is
        /// written to the row and is also visible on the caller's details object.
        /// </summary>
        public void UpdateSessionDetails(int sessionId, SessionDetails details)
        {
            details.Modified = DateTime.UtcNow;

            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                // Load returns a proxy without querying. A missing id therefore surfaces as an
                // NHibernate error when the proxy is first used, not as null.
                var avSession = session.Load<db_session>(sessionId);
                updateDBObjectFromDetails(session, details, avSession);
                session.Update(avSession);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies details onto avSession. The scenario is loaded by its composite key, given as an
        /// example db_scenario, and the snapshot by its Guid with Get, so an unknown snapshot id
        /// sets that reference to null. Dates are stored as OLE Automation doubles and Duration as
        /// total seconds, so 90 minutes becomes 5400.
        /// </summary>
        private static void updateDBObjectFromDetails(ISession session, SessionDetails details, db_session avSession)
        {
            var key = details.ScenarioKey;
            var avScenario = session.Load<db_scenario>(new db_scenario {scenarioid = key.ScenarioId, vernumber = key.VersionNumber});
            var avScenariosnapshot = session.Get<db_scenariosnapshot>(details.ScenarioSnapshotId);

            avSession.id = details.Id;
            // Names are joined with single spaces, so [a, b] becomes "a b", and a null list
            // becomes an empty string.
            avSession.peopleinvolved = convertPeopleInvolvedToDatabaseString(details.PeopleInvolved);
            avSession.state = (int)details.State;
            avSession.created = details.Created.ToOADate();
            avSession.modified = details.Modified.ToOADate();
            avSession.creator = details.Creator;
            avSession.description = details.Description;
            avSession.scenario = avScenario;
            avSession.scenariosnapshot = avScenariosnapshot;
            avSession.assessed = details.Assessed;
            avSession.groupsession = details.GroupSession;
            avSession.scenariotype = (int)details.ScenarioType;
            avSession.duration = details.Duration.TotalSeconds;
            avSession.caption = details.Caption;
            avSession.trashed = details.IsTrashed;
            avSession.roleassignments = details.RoleAssignments.ToLineData();
        }

        /// <summary>
        /// Reverse of updateDBObjectFromDetails, returning null for a null row. The scenario key is
        /// taken from the snapshot's scenario rather than from the session's own scenario
        /// reference, so the snapshot and its scenario must be present.
        /// </summary>
        private static SessionDetails convertDBObjectToDetails(db_session avSession)
        {
            if (avSession == null)
                return null;

            var details = new SessionDetails
            {
                Id = avSession.id,
                PeopleInvolved = convertPeopleInvolvedFromDatabaseString(avSession.peopleinvolved),
                State = (SessionState) avSession.state,
                Created = DateTime.FromOADate(avSession.created),
                Modified = DateTime.FromOADate(avSession.modified),
                Creator = avSession.creator,
                Description = avSession.description
            };

            var scenariosnapshot = avSession.scenariosnapshot;
            details.ScenarioKey = new ScenarioKey(scenariosnapshot.scenario.scenarioid, scenariosnapshot.scenario.vernumber);
            details.ScenarioSnapshotId = scenariosnapshot.id;
            details.Assessed = avSession.assessed;
            details.GroupSession = avSession.groupsession;
            // The stored int passes through byte before the enum cast, so only its low eight bits
            // count; for example, 257 becomes 1.
            details.ScenarioType = (ScenarioType)(byte)avSession.scenariotype;
            details.Duration = TimeSpan.FromSeconds(avSession.duration);
            details.Caption = avSession.caption;
            details.IsTrashed = avSession.trashed;
            details.RoleAssignments = RoleAssignments.FromLineData(avSession.roleassignments);

            return details;
        }
        
        private static string convertPeopleInvolvedToDatabaseString(List<string> peopleInvolved)
        {
            return peopleInvolved != null ? string.Join(" ", peopleInvolved.ToArray()) : "";
        }

        /// <summary>
        /// Inverse of the join above. Null stays null, an empty string gives an empty list, and "a
        /// b" gives [a, b], so a list saved as null comes back empty rather than null.
        /// </summary>
        private static List<string> convertPeopleInvolvedFromDatabaseString(string databaseString)
        {
            if (databaseString == null)
                return null;

            var result = new List<string>();
            if (databaseString == "")
                return result;

            result.AddRange(databaseString.Split(' '));
            return result;
        }

        /// <summary>
        /// Stores a snapshot copied from scenarioDetails in its own transaction and returns its id.
        /// A new Guid is generated when the copied data left the id empty.
        /// </summary>
        public Guid AddNewScenarioSnapshot(ScenarioDetails scenarioDetails)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                var scenariosnapshot = new db_scenariosnapshot();
                copyScenarioToScenarioSnapshot(session, scenariosnapshot, scenarioDetails);
                if (scenariosnapshot.id == Guid.Empty)
                    scenariosnapshot.id = Guid.NewGuid();

                session.Save(scenariosnapshot);
                transaction.Commit();

                return scenariosnapshot.id;
            }
        }

        /// <summary>
        /// Builds a transient db_scenario with ScenarioStore's mapping and copies its fields onto
        /// the snapshot, so the snapshot holds the values a scenario row would hold. The creator
        /// name becomes "first last" when a db_user with that login exists, and falls back to the
        /// login otherwise.
        /// </summary>
        private static void copyScenarioToScenarioSnapshot(ISession session, db_scenariosnapshot scenariosnapshot, ScenarioDetails scenarioDetails)
        {
            var dbScenario = new db_scenario();
            ScenarioStore.CopyScenarioDetailsToDBScenario(scenarioDetails, dbScenario);

            scenariosnapshot.scenariouniqueid = dbScenario.scenariouniqueid;
            scenariosnapshot.versionuniqueid = dbScenario.versionuniqueid;
            scenariosnapshot.name = dbScenario.name;
            scenariosnapshot.category = dbScenario.category;
            scenariosnapshot.creator = dbScenario.creator;
            scenariosnapshot.frameworkid = dbScenario.frameworkid;

            //this code caches the creator fullname
            var sessionCreator = session.Get<db_user>(dbScenario.creator);
            var creatorFullname = sessionCreator != null ? sessionCreator.firstname + " " + sessionCreator.lastname : dbScenario.creator;
            scenariosnapshot.creatorfullname = creatorFullname;

            scenariosnapshot.created = dbScenario.created;
            scenariosnapshot.description = dbScenario.description;
            scenariosnapshot.hiddendesc = dbScenario.hiddendesc;
            scenariosnapshot.starttime = dbScenario.starttime;
            scenariosnapshot.features = dbScenario.features;
            scenariosnapshot.groupmode = dbScenario.groupmode;
            scenariosnapshot.scenariotype = dbScenario.scenariotype;
            scenariosnapshot.exerciseobjectives = dbScenario.exerciseobjectives;
            scenariosnapshot.exerciseaim = dbScenario.exerciseaim;
            scenariosnapshot.exercisescope = dbScenario.exercisescope;
            scenariosnapshot.playersettings = dbScenario.playersettings;
            scenariosnapshot.duration = dbScenario.duration;
            scenariosnapshot.customdata = dbScenario.customdata;

            // Links the snapshot to the transient db_scenario built above, not to a row loaded
            // through the session.
            scenariosnapshot.scenario = dbScenario;
        }

        /// <summary>
        /// Inserts a session and its own new scenario snapshot in one transaction. It returns the
        /// session id and passes the snapshot id out through scenarioSnapshotId. Created and
        /// Modified come from the clock, not from details.
        /// </summary>
        public int AddNewSession(SessionDetails details, out Guid scenarioSnapshotId)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                var avSession = new db_session();
                updateDBObjectFromDetails(session, details, avSession);
                avSession.created = DateTime.UtcNow.ToOADate();
                avSession.modified = DateTime.UtcNow.ToOADate();

                // An Id of -1 in details asks for a generated id; any other value is inserted as
                // given.
                if (avSession.id == -1)
                    avSession.id = getNewSessionid(session);

                // Resolves a login to "first last", or returns the login unchanged when no such
                // user exists. CreateScenarioSnapshot is handed this lookup while it builds the
                // snapshot from the session's scenario.
                Func<string, string> lookupFullName = login =>
                {
                    var user = session.Get<db_user>(login);

                    return user == null ? login : user.firstname + " " + user.lastname;
                };

                // Replaces the snapshot reference set from details.ScenarioSnapshotId above with a
                // fresh one. The snapshot is saved before the session so the session row can refer
                // to it.
                var avScenariosnapshot = db_scenariosnapshot.CreateScenarioSnapshot(avSession.scenario, lookupFullName);
                avSession.scenariosnapshot = avScenariosnapshot;
                session.Save(avScenariosnapshot);

                session.Save(avSession);
                transaction.Commit();

                // Assigned only after the commit succeeds; a failing commit throws before this
                // line runs.
                scenarioSnapshotId = avScenariosnapshot.id;

                return avSession.id;
            }
        }

        /// <summary>
        /// Returns the highest stored session id plus one, so ids 3, 7 and 41 give 42. The query
        /// runs inside the caller's transaction.
        /// </summary>
        private static int getNewSessionid(ISession session)
        {
            var criteria = session.CreateCriteria<db_session>();
            criteria.SetProjection(Projections.Max("id"));

            return criteria.UniqueResult<int>() + 1;
        }

        /// <summary>
        /// Leaves details null when no session has that id, because Get returns null for a missing
        /// row.
        /// </summary>
        public void RetrieveSession(int sessionId, out SessionDetails details)
        {
            using (var session = _sessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                //the scenario property of the session will be fully populated by NHibernate
                var avSession = session.Get<db_session>(sessionId);

                details = convertDBObjectToDetails(avSession);
            }
        }

        /// <summary>
        /// Lists the sessions whose state is any of states, or all sessions when states is null or
        /// empty. Only the projected columns are fetched, so the lock columns come back unset on
        /// the rebuilt rows.
        /// </summary>
        public SessionDetails[] GetStoredSessionDetails(params SessionState[] states)
        {
            states = states ?? new SessionState[0];

            using (var session = _sessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                //the scenario property of the session will be fully populated by NHibernate
                var criteria = session.CreateCriteria<db_session>();

                var restriction = getOrStateRestrictions(states);
                if (restriction != null)
                    criteria.Add(restriction);

                // The order of these properties fixes the indexes read from each row below, so
                // adding or moving one means changing both places.
                criteria.SetProjection(Projections.ProjectionList()
                    .Add(Projections.Property("id"))
                    .Add(Projections.Property("scenario"))
                    .Add(Projections.Property("scenariosnapshot"))
                    .Add(Projections.Property("assessed"))
                    .Add(Projections.Property("caption"))
                    .Add(Projections.Property("created"))
                    .Add(Projections.Property("creator"))
                    .Add(Projections.Property("description"))
                    .Add(Projections.Property("duration"))
                    .Add(Projections.Property("groupsession"))
                    .Add(Projections.Property("modified"))
                    .Add(Projections.Property("peopleinvolved"))
                    .Add(Projections.Property("roleassignments"))
                    .Add(Projections.Property("state"))
                    .Add(Projections.Property("scenariotype"))
                    .Add(Projections.Property("trashed")));

                criteria.SetFetchSize(int.MaxValue);

                var rawData = criteria.List();
                var data = new List<db_session>();
                // Each row is an object array in projection order, so entry[13] is state. Each
                // cast must match the mapped type or an InvalidCastException follows.
                foreach (object[] entry in rawData)
                {
                    var avSession = new db_session();

                    avSession.id = (int)entry[0];
                    avSession.scenario = (db_scenario) entry[1];
                    avSession.scenariosnapshot = (db_scenariosnapshot) entry[2];
                    avSession.assessed = (bool) entry[3];
                    avSession.caption = (string) entry[4];
                    avSession.created = (double) entry[5];
                    avSession.creator = (string) entry[6];
                    avSession.description = (string) entry[7];
                    avSession.duration = (double) entry[8];
                    avSession.groupsession = (bool) entry[9];
                    avSession.modified = (double) entry[10];
                    avSession.peopleinvolved = (string) entry[11];
                    avSession.roleassignments = (string) entry[12];
                    avSession.state = (int) entry[13];
                    avSession.scenariotype = (int) entry[14];
                    avSession.trashed = (bool) entry[15];

                    data.Add(avSession);
                }

                var details = data.ConvertAll<db_session, SessionDetails>(avSession => convertDBObjectToDetails(avSession));

                return details.ToArray();
            }
        }

        /// <summary>
        /// Builds one equality test per state and ORs them together. CLOSED and ASSESSING give
        /// (state = CLOSED) OR (state = ASSESSING). No states give null, which callers treat as no
        /// filter, and a duplicate state just repeats a term.
        /// </summary>
        private AbstractCriterion getOrStateRestrictions(params SessionState[] states)
        {
            AbstractCriterion restriction = null;
            foreach (var state in states)
            {
                var newRestriction = Restrictions.Eq("state", (int)state);
                if (restriction == null)
                    restriction = newRestriction;
                else
                    restriction = Restrictions.Or(restriction, newRestriction);
            }

            return restriction;
        }

        /// <summary>
        /// Like RetrieveSession but returns the details, which are null for an unknown id.
        /// </summary>
        public SessionDetails GetSessionDetails(int sessionId)
        {
            using (var session = _sessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                var avSession = session.Get<db_session>(sessionId);

                return convertDBObjectToDetails(avSession);
            }
        }

        /// <summary>
        /// Commits a state change on its own. The lock methods instead call updateSessionState
        /// inside their own transactions.
        /// </summary>
        public void UpdateSessionState(int sessionId, SessionState sessionState)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                updateSessionState(session, sessionId, sessionState);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Replaces the session's competencies with the given ones, saves the changed history items,
        /// deletes the removed ones and records whether the assessment is finalised, in one transaction.
        /// </summary>
        public void UpdateSessionAssessment(int sessionId, bool isFinalised, CompetencyEntry[] competencies, List<HistoryItemDetails> updatedHistoryItems, List<Guid> deletedHistoryItemIds)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                var criteria = session.CreateCriteria<db_competency>().Add(Restrictions.Eq("sessionid", sessionId));
                foreach (var competency in criteria.List<db_competency>())
                    session.Delete(competency);
                // Sends the deletes now. NHibernate otherwise runs inserts before deletes at
                // commit, so a competency saved with the same key as a removed one could collide
                // with it.
                session.Flush();
                foreach (var competency in competencies)
                    session.Save(CompetencyStore.convertEntryToCompentencyDB(session, competency));
                foreach (var item in updatedHistoryItems)
                {
                    // The submission link is set as in HistoryItemStore.AddNewHistoryItem, so the
                    // merge keeps it.
                    var dbItem = HistoryItemStore.ConvertDetailsToDB(session, sessionId, item);
                    if (item.UserSubmission != null)
                        dbItem.usersubmissionid = item.UserSubmission.UniqueId;
                    // Merge copies the item onto an existing row with that id, or inserts it when
                    // none exists, so history items new to the database are stored as well.
                    session.Merge(dbItem);
                }
                foreach (var historyItemId in deletedHistoryItemIds)
                    session.Delete(session.Load<db_historyitem>(historyItemId.ToString()));

                var avSession = session.Load<db_session>(sessionId);
                avSession.assessed = isFinalised;
                session.Update(avSession);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Changes the state on the caller's ISession without committing; the caller owns the
        /// transaction.
        /// </summary>
        private static void updateSessionState(ISession session, int sessionId, SessionState sessionState)
        {
            var avSession = session.Load<db_session>(sessionId);
            avSession.state = (int) sessionState;
            session.Update(avSession);
        }

        /// <summary>
        /// Looks up the scenario version by its composite key, then returns every session that
        /// refers to it.
        /// </summary>
        private static IList<db_session> getSessionsForScenario(ISession session, ScenarioKey scenarioKey)
        {
            var avScenario = session.Get<db_scenario>(new db_scenario { scenarioid = scenarioKey.ScenarioId, vernumber = scenarioKey.VersionNumber });
            var criteria = session.CreateCriteria<db_session>();

            criteria.Add(Restrictions.Eq("scenario", avScenario));
            return criteria.List<db_session>();
        }

        public int[] GetSessionIdsForScenarioVersion(ScenarioKey scenarioKey)
        {
            using (var session = _sessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                var sessions = getSessionsForScenario(session, scenarioKey);
                return sessions.ConvertAll<db_session, int>(avSession => avSession.id).ToArray();
            }
        }

        /// <summary>
        /// Counts the sessions that refer to the scenario version instead of loading them; any
        /// count above zero means it is in use.
        /// </summary>
        public bool IsScenarioVersionUsedByAnySessions(ScenarioKey scenarioKey)
        {
            using (var session = _sessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                var avScenario = session.Get<db_scenario>(new db_scenario { scenarioid = scenarioKey.ScenarioId, vernumber = scenarioKey.VersionNumber });
                var criteria = session.CreateCriteria<db_session>();

                criteria.Add(Restrictions.Eq("scenario", avScenario));
                criteria.SetProjection(Projections.Count("id"));

                return criteria.UniqueResult<int>() > 0;
            }
        }

        /// <summary>
        /// Deletes the session's snapshot first, then the session, in one transaction. The snapshot
        /// is fetched with Get, so a missing snapshot row is skipped rather than throwing.
        /// </summary>
        public void DeleteSession(int sessionId)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                var avSession = session.Load<db_session>(sessionId);

                var avScenariosnapshot = session.Get<db_scenariosnapshot>(avSession.scenariosnapshot.id);
                if (avScenariosnapshot != null)
                    session.Delete(avScenariosnapshot);

                session.Delete(avSession);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Stores the duration as total seconds and stamps Modified with the current UTC time. The
        /// caption and trash updates below follow the same pattern.
        /// </summary>
        public void UpdateSessionDuration(int sessionId, TimeSpan duration)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                var avSession = session.Load<db_session>(sessionId);
                avSession.duration = duration.TotalSeconds;
                avSession.modified = DateTime.UtcNow.ToOADate();

                session.Update(avSession);
                transaction.Commit();
            }
        }

        public void UpdateSessionCaption(int sessionId, string caption)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                var avSession = session.Load<db_session>(sessionId);
                avSession.caption = caption;
                avSession.modified = DateTime.UtcNow.ToOADate();

                session.Update(avSession);
                transaction.Commit();
            }
        }

        public void UpdateSessionTrashStatus(int sessionId, bool isTrashed)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                var avSession = session.Load<db_session>(sessionId);
                avSession.trashed = isTrashed;
                avSession.modified = DateTime.UtcNow.ToOADate();

                session.Update(avSession);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Takes the debrief lock and marks the session ATTENDING in one transaction, so a refused
        /// lock leaves the state unchanged as well.
        /// </summary>
        public void AcquireDebriefLock(int sessionId, string login)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                acquireLockForSession(session, sessionId, login, LockingType.Debrief);
                updateSessionState(session, sessionId, SessionState.ATTENDING);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Clears the debrief lock and marks the session CLOSED. When the lock is already free or
        /// has lapsed, only the state change happens.
        /// </summary>
        public void ReleaseDebriefLock(int sessionId, string login)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                releaseLockForSession(session, sessionId, login, LockingType.Debrief);
                updateSessionState(session, sessionId, SessionState.CLOSED);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Assessment counterpart of AcquireDebriefLock; it moves the session to ASSESSING.
        /// </summary>
        public void AcquireAssessmentLock(int sessionId, string login)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                acquireLockForSession(session, sessionId, login, LockingType.Assess);
                updateSessionState(session, sessionId, SessionState.ASSESSING);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Assessment counterpart of ReleaseDebriefLock; it also moves the session to CLOSED.
        /// </summary>
        public void ReleaseAssessmentLock(int sessionId, string login)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                releaseLockForSession(session, sessionId, login, LockingType.Assess);
                updateSessionState(session, sessionId, SessionState.CLOSED);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Releasing a free or lapsed lock does nothing, whichever login asks. A live lock may be
        /// released only by its recorded holder. The holder is cleared but the timestamp is kept,
        /// and IsFree treats an empty holder as free.
        /// </summary>
        private void releaseLockForSession(ISession session, int sessionId, string login, LockingType lockingType)
        {
            var lockingData = getLockingData(session, sessionId, lockingType);

            if (lockingData.IsFree)
                return;

            if (lockingData.LockHolder != login)
            {
                throw new DataStoreException("You are trying to free up access to a session that doesn't belong to you.");
            }

            lockingData.LockHolder = "";
            updateLockingData(session, sessionId, lockingType, lockingData);
        }

        /// <summary>
        /// Grants the lock when it is free or already held by login, then stamps it with the
        /// current UTC time, so a holder that calls again renews the lock before it lapses. A live
        /// lock held by any other login raises SessionLockedException, which names that holder.
        /// </summary>
        private void acquireLockForSession(ISession session, int sessionId, string login, LockingType lockingType)
        {
            var lockingData = getLockingData(session, sessionId, lockingType);

            if (!lockingData.IsFree)
            {
                if (lockingData.LockHolder != login)
                    throw new SessionLockedException(string.Format("This session (#{0}) is being accessed by another user.", sessionId))
                    {
                        SessionId = sessionId,
                        LockedByUser = lockingData.LockHolder
                    };

                //otherwise we already own the lock => we'll update the timestamp to reflect this
            }

            lockingData.Timestamp = DateTime.UtcNow;
            lockingData.LockHolder = login;
            updateLockingData(session, sessionId, lockingType, lockingData);
        }

        /// <summary>
        /// Reads one lock column. Within one ISession, Load returns the same instance for the same
        /// id, so this read and the later write in updateLockingData work on one object.
        /// </summary>
        private LockingData getLockingData(ISession session, int sessionId, LockingType lockingType)
        {
            var avSession = session.Load<db_session>(sessionId);

            LockingData lockingData;
            switch (lockingType)
            {
                case LockingType.Debrief:
                    lockingData = LockingData.FromData(avSession.debriefinglockdata);
                    break;
                case LockingType.Assess:
                    lockingData = LockingData.FromData(avSession.assessinglockdata);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("lockingType");
            }
            return lockingData;
        }

        /// <summary>
        /// Serialises the lock back into its column; the change reaches the database when the
        /// caller commits.
        /// </summary>
        private void updateLockingData(ISession session, int sessionId, LockingType lockingType, LockingData lockingData)
        {
            var avSession = session.Load<db_session>(sessionId);
            var data = lockingData.ToData();
            switch (lockingType)
            {
                case LockingType.Debrief:
                    avSession.debriefinglockdata = data;
                    break;
                case LockingType.Assess:
                    avSession.assessinglockdata = data;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("lockingType");
            }

            session.Update(avSession);
        }
    }
}
