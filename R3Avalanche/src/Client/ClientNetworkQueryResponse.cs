/*
 * An abstract serializable base for query replies. It stores the responding ICommunicationContact,
 * a ClientNetworkDataType tag and a UTC creation timestamp, all set once in the constructor.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client {
    [Serializable]
    public abstract class ClientNetworkQueryResponse {
        private ICommunicationContact contact;
        private ClientNetworkDataType dataType;
        private long timestamp;

        protected ClientNetworkQueryResponse(ICommunicationContact contact, ClientNetworkDataType dataType) {
            this.contact = contact;
            this.dataType = dataType;
            // The timestamp records when the response object was built, not when the query was
            // sent.
            timestamp = DateTime.UtcNow.Ticks;
        }

        public ICommunicationContact Contact {
            get { return contact; }
        }

        public ClientNetworkDataType DataType {
            get { return dataType; }
        }

        public long Timestamp {
            get { return timestamp; }
        }
    }
}
