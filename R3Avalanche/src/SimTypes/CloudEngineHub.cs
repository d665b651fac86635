/*
 * Holds process-wide cloud factories and platform providers in static properties, set by
 * Initialise, and builds a CloudManagement from them. Initialise must run first: until then every
 * property is null and the lists returned contain nulls. The list methods build a new list on each
 * call in a fixed order, which both CreateCloudManagement and the capability lookup use.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using R3.Avalanche.Cloud;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimTypes
{
    public static class CloudEngineHub
    {
        public static ICloudCustomFactory RelayCustomFactory { get; private set; }
        public static ICloudCustomFactory ASHosterCustomFactory { get; private set; }
        public static ICloudCustomFactory AVSHosterCustomFactory { get; private set; }

        public static ICloudPlatformProvider BuiltInProvider { get; private set; }
        public static ICloudPlatformProvider AmazonProvider { get; private set; }

        public static void Initialise(
            ICloudCustomFactory avsHosterCustomFactory,
            ICloudCustomFactory asHosterFactory, 
            ICloudCustomFactory relayFactory, 
            ICloudPlatformProvider builtInProvider, 
            ICloudPlatformProvider amazonProvider)
        {
            AVSHosterCustomFactory = avsHosterCustomFactory;
            ASHosterCustomFactory = asHosterFactory;
            RelayCustomFactory = relayFactory;

            BuiltInProvider = builtInProvider;
            AmazonProvider = amazonProvider;
        }

        /// <summary>
        /// A fresh list on each call, so callers may change it without touching the hub; the order
        /// is relay, AS hoster, AVS hoster.
        /// </summary>
        public static List<ICloudCustomFactory> GetAllCustomFactories()
        {
            return new List<ICloudCustomFactory>
            {
                RelayCustomFactory,
                ASHosterCustomFactory,
                AVSHosterCustomFactory
            };
        }

        public static List<ICloudPlatformProvider> GetAllPlatformProviders()
        {
            return new List<ICloudPlatformProvider>
            {
                BuiltInProvider,
                AmazonProvider
            };
        }

        public static CloudManagement CreateCloudManagement(ISessionFactory cloudSessionFactory, int cmPort, ICapabilityProvider capabilityProvider, bool forceStateless, string preferredCloudProvider, bool performCloudDbUpgradeIfNeeded)
        {
            // Providers and factories are registered before Initialise is called on the new
            // instance, so they are already in place when it runs.
            var cm = new CloudManagement(forceStateless);

            cm.RegisterPlatformProvider(GetAllPlatformProviders().ToArray());
            cm.RegisterCustomFactory(GetAllCustomFactories().ToArray());

            cm.Initialise(cloudSessionFactory, cmPort, capabilityProvider, preferredCloudProvider);

            return cm;
        }

        public static ICloudCustomFactory GetCustomFactoryForCapability(string capabilityId)
        {
            // Returns the first factory, in the order above, whose CapabilityId equals the given
            // id, or null when none matches.
            return GetAllCustomFactories().FirstOrDefault(factory => factory.CapabilityId == capabilityId);
        }
    }
}
