// Stand-in for the Amazon EC2 platform provider: the cloud platform that starts and stops machines
// is not rebuilt. It offers no instance managers, so cloud management places services on the
// built-in platform of this machine.
using System.Collections.Generic;

namespace R3.Avalanche.Cloud
{
    public class AmazonPlatformProvider : ICloudPlatformProvider
    {
        public const string PROVIDER_ID = "AmazonPlatformProvider";

        public string ProviderId
        {
            get { return PROVIDER_ID; }
        }

        public IEnumerable<ICloudInstanceManager> CreateCloudInstanceManagers(bool isPreferredProvider)
        {
            return new List<ICloudInstanceManager>();
        }

        public string GetRecommendedInstanceTypeId(IList<ServerAgentInfo> existingServerAgents, List<IInstanceManagerContainer> existingInstanceManagers)
        {
            return null;
        }
    }
}
