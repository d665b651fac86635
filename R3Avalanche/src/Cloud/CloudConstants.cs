/*
 * Central timing constants, service endpoint names and built-in provider ids for the cloud layer.
 * It also holds readers for configuration values and helpers that decide whether a
 * heartbeat-updated object is still alive. Several intervals are derived from one another, so
 * changing CLOUD_REFRESH_INTERVAL also moves the timeout and poll limits. Liveness is checked in
 * two ways: as an NHibernate criterion for database queries and as an in-memory test. Both use the
 * same threshold and the UTC clock.
 */
using System;
using NHibernate.Criterion;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud
{
    public static class CloudConstants
    {
        public static readonly TimeSpan CLOUD_REFRESH_INTERVAL = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Four refresh intervals make the timeout: 30 s × 4 = 120 s. Static readonly initialisers
        /// run in textual order, so this line must stay below CLOUD_REFRESH_INTERVAL.
        /// </summary>
        public static readonly TimeSpan CLOUD_TIMEOUT_THRESHOLD = TimeSpan.FromMilliseconds(CLOUD_REFRESH_INTERVAL.TotalMilliseconds * 4);
        /// <summary>
        /// Half the timeout: 120 s / 2 = 60 s with the current values.
        /// </summary>
        public static readonly TimeSpan CLOUD_MAXIMUM_POLL_TIME = TimeSpan.FromMilliseconds(CLOUD_TIMEOUT_THRESHOLD.TotalMilliseconds / 2);
        public static readonly TimeSpan AGENT_CREATION_FAILED_SAFE_RETRY_INTERVAL = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan AGENT_CREATION_FAILED_RETRY_INTERVAL = TimeSpan.FromMinutes(15);
        /// <summary>
        /// A property rather than a field, so the 30-minute value is built anew on each read.
        /// </summary>
        public static TimeSpan AGENT_CREATION_TIMEOUT {
            get {
                return TimeSpan.FromMinutes(30);
            }
        }
        public static readonly TimeSpan ATOMIC_ACTION_REFRESH_INTERVAL = TimeSpan.FromSeconds(1);
        public static readonly TimeSpan CLOUD_ATOMIC_LICENSOR_CHECK_INTERVAL = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Three check intervals: 1 min × 3 = 3 min.
        /// </summary>
        public static readonly TimeSpan CLOUD_ATOMIC_LICENSOR_VALID_INTERVAL = TimeSpan.FromMilliseconds(CLOUD_ATOMIC_LICENSOR_CHECK_INTERVAL.TotalMilliseconds*3);

        public static readonly TimeSpan MIN_AGENT_IDLE_TIME_BEFORE_SHUTDOWN = TimeSpan.Zero;

        public static readonly TimeSpan SERVER_AGENT_SHUTDOWN_BECAUSE_DISCONNECTED = TimeSpan.FromHours(1); // one hour no contact then we shutdown

        /// <summary>
        /// Built from the const ids declared below; consts are compile-time values, so their later
        /// position does not matter here, unlike the derived TimeSpan fields above.
        /// </summary>
        public static readonly string MemoryInstanceTypeId = CloudLogic.GetInstanceTypeId(BUILT_IN_PROVIDER_ID, MEMORY_MANAGER_ID);
        public static readonly string StandaloneInstanceTypeId = CloudLogic.GetInstanceTypeId(BUILT_IN_PROVIDER_ID, PROGRAM_MANAGER_ID);

        public const string SERVER_AGENT_SERVICE = "Obnotix Server Agent Service";
        public const string CLOUD_NODE_GATEWAY_INTERFACE = "ServerAgent.svc";
        public const string CLOUD_MANAGEMENT_CONSUMER_INTERFACE = "Consumer.svc";
        public const string CLOUD_MANAGEMENT_NODE_INTERFACE = "Node.svc";
        public const string BUILT_IN_PROVIDER_ID = @"BuiltInPlatformProvider";
        public const string MEMORY_MANAGER_ID = @"MemoryInstanceManager";
        public const string PROGRAM_MANAGER_ID = @"ProgramInstanceManager";
        public const int CLOUD_AGENT_SERVICE_PORT = 20033;

        public static NHDBConfiguration CloudDBFromConfigFile
        {
            get
            {
                return ConfigUtils.GetDbConfig("Cloud");
            }
        }

        public static string PreferredProviderId
        {
            get
            {
                string val = ConfigUtils.GetConfig("PreferredProviderId");
                // A missing or empty setting falls back to the built-in provider.
                if (!string.IsNullOrEmpty(val)) {
                    return val;
                }
                return BUILT_IN_PROVIDER_ID; // built in provider is default
            }
        }

        public static bool DontRunCloudManagementOnAvalancheServer {
            get {
                try {
                    string val = ConfigUtils.GetConfig("DontRunCloudManagementOnAvalancheServer") ?? "";
                    // A missing or empty setting gives true, while a value that bool.Parse rejects
                    // is logged and gives false.
                    if (string.IsNullOrEmpty(val)) {
                        return true;
                    }
                    return bool.Parse(val.ToLower());
                } catch(Exception e) {
                    Devel.LogError(e, "There was an unexpected error parsing the cloud config settings for cloud management on Avalanche Server");
                }
                return false;
            }
        }

        public static string GetLoggingPath(string productName, string loggingEntity, string logRelativePath) {
            // Only leading slashes are stripped from the relative part. For example, product "P",
            // entity "E" and relative "/logs/a.txt" give "P/E/logs/a.txt". A null or empty entity
            // or relative path is left out.
            logRelativePath = (logRelativePath ?? "").TrimStart('/');
            string destFileName = GetLoggingPath(productName);
            if (!string.IsNullOrEmpty(loggingEntity)) {
                destFileName = string.Format("{0}/{1}", destFileName,loggingEntity);
            }
            if (!string.IsNullOrEmpty(logRelativePath)) {
                destFileName = string.Format("{0}/{1}", destFileName,logRelativePath);
            }
            return destFileName;
        }

        public static string GetLoggingPath(string productName) {
            return productName;
        }

        /// <summary>
        /// Query-side counterpart of IsObjectAlive: it matches rows updated at or after now minus
        /// 120 s that are not destroyed. The string property names must match the mapped ones, as
        /// in CloudManagementInfoMap.
        /// </summary>
        public static AbstractCriterion GetIsAliveCriterion() {
            SimpleExpression exp1 = Restrictions.Ge("LastUpdateTimestamp", DateTime.UtcNow - CLOUD_TIMEOUT_THRESHOLD);
            SimpleExpression exp2 = Restrictions.Eq("IsDestroyed", false);
            return Restrictions.And(exp1, exp2);
        }

        public static bool IsObjectAlive(IDestructibleObject destructibleObject) {
            if (destructibleObject.IsDestroyed) {
                return false;
            }
            // Elapsed time is measured against UtcNow, so LastUpdateTimestamp must be UTC. An
            // object exactly 120 s old still counts as alive, the same as the >= bound in
            // GetIsAliveCriterion.
            if ((DateTime.UtcNow - destructibleObject.LastUpdateTimestamp) > CLOUD_TIMEOUT_THRESHOLD) {
                return false;
            }
            return true;
        }

        public static string GetServerOwnerNameFromConfigFile()
        {
            string val = ConfigUtils.GetConfig("ServerOwnerName");
            if (!string.IsNullOrEmpty(val)) {
                return val;
            }
            // Returns a fixed placeholder instead of null when the setting is absent.
            return "ServerOwnerName_Missing";
        }

        public static CapabilityProvider GetCapabilityProviderFromConfigFile()
        {
            string keyId;
            string key;
            // Key id and key come from the Amazon helper through out parameters. Region and bucket
            // names are read one by one and passed on as found.
            AmazonEC2Utils.GetAmazonKeyFromConfigFile(out keyId, out key);
            string awsRegion = ConfigUtils.GetConfig("AWSDefaultRegion");
            string bucketName = ConfigUtils.GetConfig("AWSBucketName");
            string logBucketName = ConfigUtils.GetConfig("AWSLogBucketName");
            return new CapabilityProvider(keyId, key, bucketName, logBucketName, awsRegion);
        }

        public static bool ResetSyncAuthorityAtStart {
            get {
                try {
                    string val = ConfigUtils.GetConfig("ResetSyncAuthorityAtStart");
                    // Any parse failure is swallowed, so a bad value behaves like a missing one
                    // and gives false.
                    if (!string.IsNullOrEmpty(val)) {
                        return bool.Parse(val);
                    }
                } catch(Exception) {
                }
                return false;
            }
        }

    }
}
