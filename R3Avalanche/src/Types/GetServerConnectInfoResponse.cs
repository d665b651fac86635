/*
 * Serializable reply to a server connect-info request, holding the server's machine id, version,
 * features and current time.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class GetServerConnectInfoResponse
    {
        public string MachineId { get; set; }
        public Version ServerVersion { get; set; }
        public IAvalancheFeatures Features { get; set; }
        public DateTime ServerTime { get; set; }
    }
}
