using System.Collections.Generic;
using System.Linq;

namespace R3.Avalanche.Cloud
{
    /// <summary>
    /// The platform of this machine: server agents started in this process (MemoryInstanceManager)
    /// and server agents run as their own program on this machine (ProgramInstanceManager).
    /// </summary>
    public class BuiltInPlatformProvider : ICloudPlatformProvider
    {
        private readonly ICloudNodeRuntimeFactory cloudNodeRuntimeFactory;

        public BuiltInPlatformProvider(ICloudNodeRuntimeFactory cloudNodeRuntimeFactory)
        {
            this.cloudNodeRuntimeFactory = cloudNodeRuntimeFactory;
        }

        public string ProviderId
        {
            get { return CloudConstants.BUILT_IN_PROVIDER_ID; }
        }

        public IEnumerable<ICloudInstanceManager> CreateCloudInstanceManagers(bool isPreferredProvider)
        {
            return new List<ICloudInstanceManager>
            {
                new MemoryInstanceManager(cloudNodeRuntimeFactory),
                new ProgramInstanceManager()
            };
        }

        /// <summary>
        /// Agents in this process when the manager may start one, else the agents running as a
        /// program on this machine.
        /// </summary>
        public string GetRecommendedInstanceTypeId(IList<ServerAgentInfo> existingServerAgents, List<IInstanceManagerContainer> existingInstanceManagers)
        {
            var creator = existingInstanceManagers.FirstOrDefault(container => container.Manager != null && container.Manager.SupportInstanceCreation);
            return creator != null ? creator.InstanceTypeId : CloudConstants.StandaloneInstanceTypeId;
        }
    }
}
