/*
 * Carries a dashboard snapshot of the cloud management and server agent version strings plus
 * counts of active cloud workers, Avalanche servers, sessions and relays, as a data contract that
 * can be sent or serialized.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [DataContract]
    public class CloudDashboardData
    {
        [DataMember]
        public string CloudManagementVersion { get; set; }

        [DataMember]
        public string ServerAgentVersion { get; set; }

        [DataMember]
        public int ActiveCloudWorkerNumber { get; set; }

        [DataMember]
        public int ActiveAvalancheServerNumber { get; set; }

        [DataMember]
        public int ActiveAvalancheSessionNumber { get; set; }

        [DataMember]
        public int ActiveAvalancheRelayNumber { get; set; }

        /// <summary>
        /// Leaves every property at its default, null versions and zero counts, for callers that
        /// set properties afterwards.
        /// </summary>
        public CloudDashboardData()
        {
        }

        /// <summary>
        /// Takes the two versions first and then the four counts in the same order as the
        /// properties above.
        /// </summary>
        public CloudDashboardData(string cloudManagementVersion, string serverAgentVersion, int activeCloudWorkerNumber, int activeAvalancheServerNumber, int activeAvalancheSessionNumber, int activeAvalancheRelayNumber)
        {
            CloudManagementVersion = cloudManagementVersion;
            ServerAgentVersion = serverAgentVersion;
            ActiveCloudWorkerNumber = activeCloudWorkerNumber;
            ActiveAvalancheServerNumber = activeAvalancheServerNumber;
            ActiveAvalancheSessionNumber = activeAvalancheSessionNumber;
            ActiveAvalancheRelayNumber = activeAvalancheRelayNumber;
        }
    }
}
