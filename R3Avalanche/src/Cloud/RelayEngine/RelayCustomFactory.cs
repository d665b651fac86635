/*
 * Ties the relay capability together: it creates the node engine, capability manager and consumer
 * engine, supplies default service settings, and turns a service's settings into the resource
 * needed to run it. CalculateResourceForServiceSettings parses the three settings keyed by
 * RelayServiceDescriptionKey names, looks up the unit for the usage in the capability
 * configuration, and scales it by the number of relays required. The default capability
 * configuration supplies the audio and camera entries that lookup needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Cloud.CloudComponents;
using R3.Avalanche.Cloud.Addon.CloudObjects;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud.RelayEngine
{
    public class RelayCustomFactory : ICloudCustomFactory
    {
        public const string CAPABILITY_ID = "Relay";

        public string CapabilityId
        {
            get { return CAPABILITY_ID; }

        }

        public ICloudNodeEngine CreateCloudNodeEngine()
        {
            return new RelayNodeEngine();
        }

        public ICloudCapabilityManager CreateCapabilityManager()
        {
            return new RelayCapabilityManager();
        }

        public ICloudConsumerEngine CreateConsumerEngine()
        {
            return new RelayConsumer();
        }

        /// <summary>
        /// Keys are the enum names that CalculateResourceForServiceSettings reads back, and the
        /// default strings parse there: "Audio" through Enum.Parse, "4" through int.Parse and
        /// "true" through bool.Parse.
        /// </summary>
        public Dictionary<String, ParameterSpec<string>> CreateDefaultServiceSettings()
        {
            Dictionary<String, ParameterSpec<string>> param = new Dictionary<string, ParameterSpec<string>>();

            RelayServiceDescriptionKey key = RelayServiceDescriptionKey.RelayUsage;
            param[key.ToString()] = new ParameterSpec<string>("The value needs to be at either { Audio, Camera, PeerAudio }", RelayServiceUsage.Audio.ToString());

            key = RelayServiceDescriptionKey.NumberOfHost;
            param[key.ToString()] = new ParameterSpec<string>("The value needs to be a number", "4");

            key = RelayServiceDescriptionKey.ConnectToEveryone;
            param[key.ToString()] = new ParameterSpec<string>("The value needs to be either true or false", "true");

            return param;
        }

        /// <summary>
        /// Enum.Parse, int.Parse and bool.Parse throw on strings they cannot parse, so one
        /// malformed setting fails the whole calculation.
        /// </summary>
        public CloudResourceUnit CalculateResourceForServiceSettings(IDictionary<String, String> serviceSettings, CloudCapabilityConfiguration capabilityConfiguration)
        {
            
            var relayUsage = serviceSettings[RelayServiceDescriptionKey.RelayUsage.ToString()];
            var hostCount = serviceSettings[RelayServiceDescriptionKey.NumberOfHost.ToString()];
            var connectToEveryone = serviceSettings[RelayServiceDescriptionKey.ConnectToEveryone.ToString()];

            RelayServiceUsage usage = (RelayServiceUsage)(Enum.Parse(typeof(RelayServiceUsage), relayUsage));
            int numHost = int.Parse(hostCount);
            bool mustConnectToEveryone = bool.Parse(connectToEveryone);

            CloudResourceUnit resource = getResourceForUsage(usage, capabilityConfiguration);

            //calculate number of relay required for connection
            int numRelay = Math.Max(numHost, 1);
            // numRelay is at least 1, even for a host count of 0 or below. With everyone connected
            // it becomes n×(n−1): the default 4 hosts give 4×3 = 12, while 1 host stays at 1, and
            // 4 hosts without connect-to-everyone give 4.
            if (mustConnectToEveryone && numRelay > 1)
            {
                numRelay *= (numRelay-1); //every user will have a relay
            }
            // The result is the per-usage unit scaled by numRelay, for example 12 times the audio
            // unit under the default settings.
            CloudResourceUnit total = resource.Clone();
            total.Multiply(numRelay);

            return total;
        }

        /// <summary>
        /// PeerAudio shares the audio resource entry with Audio; any other enum value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        static CloudResourceUnit getResourceForUsage(RelayServiceUsage relayUsage, CloudCapabilityConfiguration capabilityConfiguration)
        {
            #region implementation
            switch (relayUsage)
            {
                case RelayServiceUsage.Audio:
                case RelayServiceUsage.PeerAudio:
                    return capabilityConfiguration.ResourceConsumptionPerActivity[RelayServiceActivity.RelayUsage_Resource_Audio.ToString()];
                case RelayServiceUsage.Camera:
                    return capabilityConfiguration.ResourceConsumptionPerActivity[RelayServiceActivity.RelayUsage_Resource_Camera.ToString()];
                default:
                    throw new ArgumentOutOfRangeException();
            }
            #endregion
        }

        /// <summary>
        /// The two per-activity entries use the same RelayServiceActivity names that
        /// getResourceForUsage looks up: audio defaults to (5,5,0,0) and camera to (20,20,0,0) for
        /// each relay counted.
        /// </summary>
        public CloudCapabilityConfigurationSpec CreateDefaultCapabilityConfiguration()
        {
            CloudResourceUnit unit = new CloudResourceUnit(40, 40, 0, 0);

            return new CloudCapabilityConfigurationSpec(CAPABILITY_ID, 100, unit, TimeSpan.FromMinutes(15))
            {
                ResourceConsumptionPerActivity =
                {
                    [RelayServiceActivity.RelayUsage_Resource_Audio.ToString()] = new ParameterSpec<CloudResourceUnit>("Resource required for audio relay.", new CloudResourceUnit(5,5,0,0)),
                    [RelayServiceActivity.RelayUsage_Resource_Camera.ToString()] = new ParameterSpec<CloudResourceUnit>("Resource required for camera relay.", new CloudResourceUnit(20,20,0,0)),
                }
            };
        }

        /// <summary>
        /// Relays need no domain preinitialise object and keep no preemptive nodes.
        /// </summary>
        public DomainPreinitialiseObject CreateDomainPreinitialiseObject()
        {
            return null;
        }

        public int GetPreemptiveNodes()
        {
            return 0;
        }
    }
}
