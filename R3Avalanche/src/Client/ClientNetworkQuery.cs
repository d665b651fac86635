/*
 * An abstract serializable base for queries. It stores the sender's login, a ClientNetworkDataType
 * tag and a creation timestamp, all fixed at construction and read-only afterwards.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client {
    [Serializable]
    public abstract class ClientNetworkQuery {
        private string sourceLogin;
        private ClientNetworkDataType dataType;
        private long timestamp;

        protected ClientNetworkQuery(string sourceLogin, ClientNetworkDataType dataType) {
            this.sourceLogin = sourceLogin;
            this.dataType = dataType;
            // Stored in UTC ticks of 100 nanoseconds, so timestamps from different time zones
            // compare directly.
            timestamp = DateTime.UtcNow.Ticks;
        }

        public string SourceLogin {
            get { return sourceLogin; }
        }

        public ClientNetworkDataType DataType {
            get { return dataType; }
        }

        public long Timestamp {
            get { return timestamp; }
        }
    }
}
