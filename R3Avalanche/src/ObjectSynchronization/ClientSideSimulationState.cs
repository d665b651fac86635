/*
 * A mutable holder for the client's view of a session: scenario clock time, elapsed session time
 * and session id, exposed through get/set properties for IClientSessionInformationSource.
 */
using System;
using R3.Avalanche.Client;
using R3.Avalanche.Types;

namespace ObjectSynchronization {
    public class ClientSideSimulationState: IClientSessionInformationSource {
        private DateTime scenarioTime;
        public DateTime ScenarioTime {
            get { return scenarioTime; }
            set { scenarioTime = value; }
        }
        public TimeSpan SessionTime {
            get { return sessionTime; }
            set { sessionTime = value; }
        }

        public int SessionId {
            get { return sessionId; }
            set { sessionId = value; }
        }

        TimeSpan sessionTime;
        private int sessionId;

        /// <summary>
        /// Until set, the fields hold DateTime.MinValue, TimeSpan.Zero and 0.
        /// </summary>
        public ClientSideSimulationState() {}
    }
}
