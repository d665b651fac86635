// Stand-in for the Amazon EC2 platform helpers (the cloud platform that starts and stops machines is
// not rebuilt). The AWS key and region come from the configuration as the callers expect; the
// program does not run on an EC2 instance here unless the configuration names one (AWSInstanceName).
using System.Configuration;
using Amazon;

namespace R3.Avalanche.Utils
{
    public static class AmazonEC2Utils
    {
        public static void GetAmazonKeyFromConfigFile(out string keyId, out string key)
        {
            keyId = ConfigurationManager.AppSettings["AWSAccessKey"];
            key = ConfigurationManager.AppSettings["AWSSecretKey"];
        }

        public static bool IsAmazonInstance
        {
            get { return !string.IsNullOrEmpty(GetAmazonInstanceName()); }
        }

        public static string GetAmazonInstanceName()
        {
            return ConfigurationManager.AppSettings["AWSInstanceName"];
        }

        public static RegionEndpoint GetRegionByName(string regionName)
        {
            return RegionEndpoint.GetBySystemName(regionName);
        }
    }
}
