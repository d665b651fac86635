/*
 * Tracks which content records each scenario uses, as db_contentusage rows linking content to a
 * scenario. It also finds "_injects" content that no scenario uses. The static helpers run on a
 * session the caller passes in and neither commit nor flush, so the caller's transaction decides
 * when their saves and deletes take effect. A full update clears a scenario's usages and rebuilds
 * them, while the add method only appends. GetContentSyncInfo turns a scenario's usages into file
 * details for synchronisation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;
using R3.Avalanche.Types;

namespace R3.Avalanche.Store.NH
{
    public class ContentUsageStore
    {
        protected ISessionFactory sessionfactory;

        public ContentUsageStore(ISessionFactory sessionfactory)
        {
            this.sessionfactory = sessionfactory;
        }

        /// <summary>
        /// Runs one query: distinct ids of content in the "_injects" category whose id is not among
        /// the distinct content values referenced by any usage row.
        /// </summary>
        public IList<string> GetAllStrayContentIds()
        {
            using (var session = sessionfactory.OpenSession())
            {
                var usageCriteria = createCriteriaForUsedContent();

                var criteria = session.CreateCriteria<db_content>();
                criteria.Add(Restrictions.Eq("category", "_injects"));
                criteria.Add(Subqueries.PropertyNotIn("id", usageCriteria));
                
                criteria.SetProjection(Projections.Distinct(Projections.Property("id")));
                return criteria.List<string>();
            }
        }

        /// <summary>
        /// Detached criteria need no session, so it can be built before one is opened and used as a
        /// NOT IN subquery.
        /// </summary>
        private static DetachedCriteria createCriteriaForUsedContent()
        {
            var usageCriteria= DetachedCriteria.For<db_contentusage>();
            usageCriteria.SetProjection(Projections.Distinct( Projections.Property("content"))); 
            return usageCriteria;
        }

        public static void DoFullUpdateContentUsageOfScenario(ISession session, db_scenario scenario, string[] used_content_ids)
        {
            // A null array is treated as empty, so a full update with null just removes every
            // usage the scenario has.
            used_content_ids = used_content_ids ?? new string[0];

            //delete all old ones
            deleteAllContentUsageRelatedToScenario(session, scenario);

            foreach (var content_id in used_content_ids)
            {
                // Get returns null for an id with no content row, so unknown ids are skipped
                // silently. Duplicate ids each save a separate usage row.
                var content = session.Get<db_content>(content_id);
                if (content != null)
                {
                    var usage = new db_contentusage();
                    usage.content = content;
                    usage.scenario_user = scenario;
                    session.Save(usage);
                }
            }
        }

        /// <summary>
        /// Existing usages are kept. Passing an id the scenario already uses adds another row for
        /// it.
        /// </summary>
        public static void AddContentUsageOfScenario(ISession session, db_scenario dbscenario, string[] usedContentIds)
        {
            usedContentIds = usedContentIds ?? new string[0];

            foreach (var content_id in usedContentIds)
            {
                var content = session.Get<db_content>(content_id);
                if (content != null)
                {
                    var usage = new db_contentusage();
                    usage.content = content;
                    usage.scenario_user = dbscenario;
                    session.SaveOrUpdate(usage); 
                }
            }
        }

        private static void deleteAllContentUsageRelatedToScenario(ISession session, db_scenario scenario)
        {
            var crit = session.CreateCriteria<db_contentusage>();
            crit.Add(Restrictions.Eq("scenario_user", scenario));
            // Each matching usage is loaded and then deleted one at a time through the session.
            StructureUtils.Foreach(crit.List<db_contentusage>(), p => session.Delete(p));
        }

        public void DeleteContentUsageForScenario(ISession session, db_scenario scenario)
        {
            deleteAllContentUsageRelatedToScenario(session, scenario);
        }


        /// <summary>
        /// Adds one content entry per usage row of the scenario, taking its id, type, timestamp,
        /// length and MD5 from the linked content record.
        /// </summary>
        public ContentSynchronizationInfo GetContentSyncInfo(IFileStore contentStorage,ISession session, db_scenario scenario)
        {
            //get usage from database
            var crit = session.CreateCriteria<db_contentusage>();
            crit.Add(Restrictions.Eq("scenario_user", scenario));
            var usages = crit.List<db_contentusage>(); 

            var retValue = new ContentSynchronizationInfo();
            foreach (var usage in usages)
            {
                var fileDetails = FileStore<db_content>.ExtractFileDetails(usage.content); 

                retValue.AddContentInfo(fileDetails.Id, fileDetails.Type, fileDetails.Timestamp, fileDetails.DataLength, fileDetails.MD5Hash);    
            }

            return retValue;
        }

    }
}
