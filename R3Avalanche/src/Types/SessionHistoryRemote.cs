/*
 * Wraps a SessionHistory in a MarshalByRefObjectPersistent object so the history can be used
 * through a remote reference. CreateFromLocalHistory wraps the given instance itself, while
 * CreateFromRemoteHistory starts from a new empty SessionHistory and passes the remote source to
 * copySafelyAcrossAppDomains. Duration and the batch count read from the wrapped history.
 */
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// This class is an instance of session history that is entirely remote.
    /// </summary>
    public class SessionHistoryRemote : MarshalByRefObjectPersistent
    {
        /// <summary>
        /// Number of items per batch used by GetAllItemsBatchCount.
        /// </summary>
        private const int BATCH_SIZE = 20;

		private SessionHistory sessionHistory;

		private SessionHistoryRemote(SessionHistory sessionHistory)
		{
			this.sessionHistory = sessionHistory;
		}

        public static SessionHistoryRemote CreateFromLocalHistory(SessionHistory localHistory)
        {
            return new SessionHistoryRemote(localHistory);
        }

        public static SessionHistoryRemote CreateFromRemoteHistory(SessionHistoryRemote remoteHistory)
        {
            SessionHistoryRemote historyToReturn = new SessionHistoryRemote(null);
            historyToReturn.sessionHistory = new SessionHistory();
            historyToReturn.copySafelyAcrossAppDomains(remoteHistory);
            return historyToReturn;
        }


        private double Duration
        {
            get { return sessionHistory.Duration; }
        }

        private int GetAllItemsBatchCount
        {
            // Integer division drops a partial batch: 45 items give 2 batches, and the last 5
            // items are not counted.
            get { return sessionHistory.GetAllItems().Length / BATCH_SIZE; }
        }

        private void copySafelyAcrossAppDomains(SessionHistoryRemote source)
        {
        }

    }
}
