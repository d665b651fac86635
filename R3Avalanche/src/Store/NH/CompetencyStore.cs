/*
 * Stores competency entries through NHibernate and converts between stored db_competency rows and
 * CompetencyEntry values. Each public method opens its own session and transaction from the
 * injected factory. The read methods run a criteria query, return null when nothing matches, and
 * otherwise map every row through convertDBObjectToCompetencyEntry. Dates are kept as OLE
 * Automation doubles, and an entity with empty login and role stands for the entire group.
 * convertEntryToCompentencyDB is the reverse mapping; it is static and works within a session the
 * caller supplies, where it also looks up the scenario row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Store.NH
{
    /// <summary>
    /// Provides the ability to store/retrieve competency entries.
    /// </summary>
    public class CompetencyStore : ICompetencyStore, IAvailabilityTestable
    {
        /// <summary>
        /// Every public method opens a fresh session from this factory, so no session or cached
        /// entity outlives a single call.
        /// </summary>
        private ISessionFactory sessionFactory;

        /// <summary>
        /// Constructs a new instance of CompetencyStore.
        /// </summary>
        public CompetencyStore(ISessionFactory sessionFactory)
        {
            this.sessionFactory = sessionFactory;
        }

        #region IAvailabilityTestable Members

        /// <summary>
        /// Does nothing and opens no session, so it returns without touching the database.
        /// </summary>
        public void TestAvailability()
        {
        }

        #endregion


        /// <summary>
        /// The rows are loaded in the same session that deletes them, and the commit comes after
        /// the loop, so all deletes commit together; an exception leaves the transaction
        /// uncommitted when it is disposed. With no matching rows, an empty transaction is
        /// committed.
        /// </summary>
        public void DeleteAllCompetenciesForSession(int sessionId)
        {
            using (ISession session = sessionFactory.OpenSession())
                using (ITransaction tx = session.BeginTransaction())
                {
                    foreach (db_competency competency in getCompetenciesForSessionId(session, sessionId))
                    {
                        session.Delete(competency);                        
                    }
                    tx.Commit();
                }
        }

        /// <summary>
        /// Runs in the caller's session, so the returned entities stay attached to it and can be
        /// deleted there.
        /// </summary>
        private IList<db_competency> getCompetenciesForSessionId(ISession session, int sessionId)
        {
            ICriteria criteria = session.CreateCriteria<db_competency>();
            criteria.Add(Restrictions.Eq("sessionid", sessionId));

            return criteria.List<db_competency>();
        }


        public CompetencyEntry[] GetCompetenciesForSession(int sessionId)
        {
            // This read transaction is never committed; it ends when the using block disposes it.
            using (ISession session = sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    IList<db_competency> competenciesDB = getCompetenciesForSessionId(session, sessionId);

                    // Callers get null rather than an empty array when the session has no entries,
                    // so they must check for null.
                    if (competenciesDB.Count == 0)
                    {
                        return null;
                    }

                    // Conversion runs before the session is disposed, so each row's scenario
                    // reference is read while the session is still open.
                    return StructureUtils.ConvertAll(competenciesDB, (comp => convertDBObjectToCompetencyEntry(comp))).ToArray();
                }
        }

        private CompetencyEntry convertDBObjectToCompetencyEntry(db_competency competency)
        {
            // The stored value is an OLE Automation date, for example 0.5 becomes 30 December 1899
            // at 12:00.
            DateTime date = DateTime.FromOADate(competency.date);
            db_scenario dbScenario = competency.scenario;
            // A row with no scenario maps to ScenarioKey.None; otherwise the key is built from the
            // scenario's id and version number.
            ScenarioKey scenarioKey = dbScenario == null ? ScenarioKey.None : new ScenarioKey(dbScenario.scenarioid, dbScenario.vernumber);
            AssessableEntity entity;
            // Only when both login and role are null or empty is the entry treated as the whole
            // group; if just one is set, the entity is built with the other left as stored.
            if (string.IsNullOrEmpty(competency.login) && string.IsNullOrEmpty(competency.role))
            {
                entity = AssessableEntity.ENTIRE_GROUP;
            }
            else
            {
                entity = new AssessableEntity(competency.login, competency.role);
            }
            return new CompetencyEntry(date, competency.sessionid, scenarioKey, entity, competency.competencyText, competency.notes);
        }

        /// <summary>
        /// Returns a new, unsaved object; the caller must save it in a session. That session must
        /// be open because the scenario row is looked up through it.
        /// </summary>
        internal static db_competency convertEntryToCompentencyDB(ISession session, CompetencyEntry competencyValue)
        {
            db_competency competencyDB = new db_competency();
            competencyDB.date = competencyValue.Date.ToOADate();
            competencyDB.sessionid = competencyValue.SessionId;
            competencyDB.scenario = getScenarioDB(session, competencyValue.ScenarioKey);
            if (competencyValue.Entity == AssessableEntity.ENTIRE_GROUP)
            {
                // Empty strings match the test in convertDBObjectToCompetencyEntry, so a
                // whole-group entry reads back as ENTIRE_GROUP.
                competencyDB.login = "";
                competencyDB.role = "";
            }
            else
            {
                // Null values are stored as empty strings, so an entity with both login and role
                // null also reads back as ENTIRE_GROUP.
                competencyDB.login = competencyValue.Entity.Login ?? "";
                competencyDB.role = competencyValue.Entity.Role ?? "";
            }
            competencyDB.competencyText = competencyValue.Competency;
            competencyDB.notes = competencyValue.Notes;

            return competencyDB;
        }


        private static db_scenario getScenarioDB(ISession session, ScenarioKey scenarioKey)
        {
            ICriteria criteria = session.CreateCriteria<db_scenario>();
            criteria.Add(Restrictions.Eq("scenarioid", scenarioKey.ScenarioId));
            criteria.Add(Restrictions.Eq("vernumber", scenarioKey.VersionNumber));

            // Matches on both id and version; UniqueResult yields null when no row matches and
            // throws if more than one does.
            return criteria.UniqueResult<db_scenario>();
        }


        public CompetencyEntry[] GetCompetenciesForScenario(ScenarioKey scenarioKey)
        {
            using (ISession session = sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    ICriteria criteria = session.CreateCriteria<db_competency>();
                    // Filters through the scenario association, so only entries linked to that
                    // exact scenario id and version are returned.
                    criteria.Add(Restrictions.Eq("scenario.scenarioid", scenarioKey.ScenarioId));
                    criteria.Add(Restrictions.Eq("scenario.vernumber", scenarioKey.VersionNumber));

                    IList<db_competency> competenciesDB = criteria.List<db_competency>();

                    if (competenciesDB.Count == 0)
                    {
                        return null;
                    }

                    return StructureUtils.ConvertAll(competenciesDB, (comp => convertDBObjectToCompetencyEntry(comp))).ToArray();
                }
        }


        public CompetencyEntry[] GetCompetenciesForUser(string userLogin)
        {
            using (ISession session = sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    ICriteria criteria = session.CreateCriteria<db_competency>();
                    // An exact login match; whole-group entries store an empty login, so they are
                    // not returned for a non-empty userLogin.
                    criteria.Add(Restrictions.Eq("login", userLogin));

                    IList<db_competency> competenciesDB = criteria.List<db_competency>();

                    if (competenciesDB.Count == 0)
                    {
                        return null;
                    }

                    return StructureUtils.ConvertAll(competenciesDB, (comp => convertDBObjectToCompetencyEntry(comp))).ToArray();
                }
        }


        public CompetencyEntry[] GetAllCompetencies()
        {
            using (ISession session = sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    // No restriction is added, so every competency row is loaded.
                    ICriteria criteria = session.CreateCriteria<db_competency>();

                    IList<db_competency> competenciesDB = criteria.List<db_competency>();

                    if (competenciesDB.Count == 0)
                    {
                        return null;
                    }

                    return StructureUtils.ConvertAll(competenciesDB, (comp => convertDBObjectToCompetencyEntry(comp))).ToArray();
                }
        }
    }
}
