/*
 * Wraps a live ICloudNodeRuntime for one active node, capturing its agent id and related provision
 * id when built while reading node information from the runtime on every access; two instances are
 * equal exactly when their agent ids match.
 */
using System;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    public class ActiveCloudNodeData
    {
        public String AgentId { get; private set; }

        public ICloudNodeRuntime CloudNodeRuntime { get; private set; }

        public string Status { get; set; }

        public CloudNodeInformation CloudNodeInformation
        {
            get { return CloudNodeRuntime.NodeInfo; }
        }

        public Guid RelatedProvisionId { get; private set; }

        /// <summary>
        /// Reads cloudNodeRuntime.NodeInfo immediately, so both the runtime and its NodeInfo must
        /// be non-null here.
        /// </summary>
        public ActiveCloudNodeData(ICloudNodeRuntime cloudNodeRuntime)
        {
            CloudNodeRuntime = cloudNodeRuntime;
            AgentId = CloudNodeRuntime.AgentId;
            RelatedProvisionId = CloudNodeRuntime.NodeInfo.RelatedProvisionId;
        }

        public override string ToString()
        {
            return string.Format("Capability: {0}", CloudNodeInformation.CapabilityId ?? "None");
        }

        public bool Equals(ActiveCloudNodeData obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals(obj.AgentId, AgentId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a subclass instance never equals an
            // ActiveCloudNodeData even with the same AgentId.
            if (obj.GetType() != typeof (ActiveCloudNodeData)) return false;
            return Equals((ActiveCloudNodeData) obj);
        }

        public override int GetHashCode()
        {
            return AgentId == null ? 0 : AgentId.GetHashCode();
        }

    }
}
