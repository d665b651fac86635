/*
 * Saves and reads session history items through NHibernate, storing each HistoryItemDetails as
 * serialized text in the data column of a db_historyitem row keyed by the item's guid. Reads for a
 * session fetch every row whose session id matches, then either deserialize each data string or
 * return the strings untouched. Writes rebuild a fresh row from the details with
 * ConvertDetailsToDB and also copy the user submission id into its own column. Every public method
 * opens and disposes its own session; writes also commit their own transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Restrictions = NHibernate.Criterion.Restrictions;

namespace R3.Avalanche.Store.NH
{
    /// <summary>
    /// Database implementation for historyitem store
    /// </summary>
    public class HistoryItemStore : IHistoryItemStore, IAvailabilityTestable
    {
        private readonly ISessionFactory dataSessionFactory;

        public HistoryItemStore(ISessionFactory sessionFactory)
        {
            dataSessionFactory = sessionFactory;
        }

      
        #region IHistoryItemStore Members

        public void TestAvailability()
        {
        }

        /// <summary>
        /// implement the history item store interface, special performance considerations must be taken.  The indexes must be optimized
        /// </summary>
        public HistoryItemDetails[] GetHistoryItemsForSession(int sessionID)
        {
            using (var session = dataSessionFactory.OpenSession())
            {
                IList<db_historyitem> dbItems;
                // Fetching and converting each run inside their own SpeedProfiler scope, which is
                // disposed as each step ends.
                using (new SpeedProfiler(
                    string.Format("Retrieving history items for session {0} in compressed format from database",
                                  sessionID)))
                    dbItems = getDbHistoryItems(sessionID, session);

                using (
                    new SpeedProfiler(
                        string.Format(
                            "Converting compressed format history items for session {0} to HistoryItemDetails objects",
                            sessionID)))
                    return dbItems.ConvertAll(item => convertDBToDetails(item)).ToArray();
            }
        }

        // when retrieving the items from the db we have to serialize them before serializing the whole thing.. as contains objgraph templates
        public string[] GetHistoryItemsForSessionNonDeserialized(int sessionID)
        {
            using (var session = dataSessionFactory.OpenSession())
            {
                IList<db_historyitem> dbItems;
                using (new SpeedProfiler(
                    string.Format("Retrieving history items for session {0} in compressed format from database",
                                  sessionID)))
                    dbItems = getDbHistoryItems(sessionID, session);

                using (
                    new SpeedProfiler(
                        string.Format(
                            "Converting compressed format history items for session {0} to an array of compressed format strings ready for deserialization",
                            sessionID)))
                    return dbItems.ConvertAll(item => item.data).ToArray();
            }
        }


        /// <summary>
        /// Filters on the id of the associated db_session, so only the items of that one session
        /// are returned.
        /// </summary>
        private static IList<db_historyitem> getDbHistoryItems(int sessionID, ISession session)
        {
            var historyItemCriteria = session.CreateCriteria<db_historyitem>();
            historyItemCriteria.Add(Restrictions.Eq("session.id", sessionID));
            // The fetch size is set to int.MaxValue so the whole result is requested at once.
            historyItemCriteria.SetFetchSize(int.MaxValue);
            return historyItemCriteria.List<db_historyitem>();
        }
     
        
        private HistoryItemDetails convertDBToDetails(db_historyitem dbItem)
        {
            // The data column holds the entire HistoryItemDetails as text written by
            // SerializeUtils.ToText, so deserializing it rebuilds the full object.
            return (HistoryItemDetails) SerializeUtils.FromText(dbItem.data);
        }


        public Guid AddNewHistoryItem(int sessionID, HistoryItemDetails itemDetails)
        {
            using (var session = dataSessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    var item = ConvertDetailsToDB(session, sessionID, itemDetails);
                    // The submission link goes into its own column, which lets
                    // GetHistoryItemWithUserSubmission query it without deserializing data.
                    if (itemDetails.UserSubmission != null)
                        item.usersubmissionid = itemDetails.UserSubmission.UniqueId;
                    session.Save(item);
                    transaction.Commit();
                    // The returned id is the same guid used as the row key, so DeleteHistoryItem
                    // can later load the row by it.
                    return itemDetails.UniqueId;
                }
            }
        }

        public static db_historyitem ConvertDetailsToDB(ISession session, int sessionID, HistoryItemDetails itemDetails)
        {
            // Load gives an NHibernate reference to the session row by id, used only to set the
            // foreign key.
            var session_item = session.Load<db_session>(sessionID);

            // Only the guid, session, item type and serialized text are set here; callers add
            // usersubmissionid themselves.
            return new db_historyitem
                       {
                           guid = itemDetails.UniqueId.ToString(),
                           session = session_item,
                           itemtype = (int) itemDetails.Type,
                           data = SerializeUtils.ToText(itemDetails)
                       };
        }

        public void UpdateHistoryItem(Guid historyItemID, int sessionId, HistoryItemDetails itemDetails)
        {
            using (var session = dataSessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // The rebuilt item gets usersubmissionid set as in AddNewHistoryItem, so an
                    // update keeps that link.
                    var item = ConvertDetailsToDB(session, sessionId, itemDetails);
                    if (itemDetails.UserSubmission != null)
                        item.usersubmissionid = itemDetails.UserSubmission.UniqueId;
                    session.SaveOrUpdate(item);
                    transaction.Commit();
                }
            }
        }

        public void DeleteHistoryItem(HistoryItemDetails details)
        {
            using (var session = dataSessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // The row is located by the string form of the item's guid, matching how
                    // ConvertDetailsToDB keyed it.
                    var item = session.Load<db_historyitem>(details.UniqueId.ToString());
                    session.Delete(item);
                    transaction.Commit();
                }
            }
        }
        #endregion

        public HistoryItemDetails GetHistoryItemWithUserSubmission(Guid userSubmissionId)
        {
            // An empty guid returns null without touching the database.
            if (userSubmissionId == Guid.Empty)
                return null;

            using (var session = dataSessionFactory.OpenSession())
            {
                var historyItemCriteria = session.CreateCriteria<db_historyitem>();
                historyItemCriteria.Add(Restrictions.Eq("usersubmissionid", userSubmissionId));
                var items = historyItemCriteria.List<db_historyitem>();
                // If several rows share the submission id, only the first returned is used; with
                // none the method returns null.
                if(items.Count>0)
                    return convertDBToDetails(items[0]);
            }
            return null;
        }
    }
}
