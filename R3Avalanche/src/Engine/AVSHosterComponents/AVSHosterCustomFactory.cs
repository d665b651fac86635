/*
 * Defines the "AVSHoster" cloud capability in the same shape as ASHoster, but its node publishes
 * an IServerInfoWCF with no callback contract and ignores setup parameters. getPublishedObject
 * calls serverFactory with no arguments and keeps the result. stop disposes it when it is
 * IDisposable and clears it, and GetNodeStatus reports "Running" only while the field holds a
 * server.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Cloud;
using R3.Avalanche.Cloud.HosterBaseComponents;
using R3.Avalanche.Engine.HosterBaseComponents;
using R3.Avalanche.Server;

namespace R3.Avalanche.Engine.AVSHosterComponents
{
    /// <summary>
    /// Cloud capability that hosts an Avalanche server: its node publishes the server's
    /// IServerInfoWCF over WCF, and its consumer hands the client a proxy to it. The consumer side
    /// (the launcher) builds it without a server; the server side gives it the server to publish.
    /// </summary>
    public class AVSHosterCustomFactory : ICloudCustomFactory
    {
        public const string CAPABILITY_ID = "AVSHoster";

        /// <summary>
        /// Null after the parameterless constructor; a node engine built from such a factory throws
        /// a NullReferenceException in getPublishedObject.
        /// </summary>
        private readonly Func<IServerInfoWCF> serverFactory;

        public AVSHosterCustomFactory()
        {
        }

        public AVSHosterCustomFactory(Func<IServerInfoWCF> serverFactory)
        {
            this.serverFactory = serverFactory;
        }

        public string CapabilityId
        {
            get { return CAPABILITY_ID; }
        }

        public ICloudCapabilityManager CreateCapabilityManager()
        {
            return new AVSHosterCapabilityManager();
        }

        public ICloudNodeEngine CreateCloudNodeEngine()
        {
            return new AVSHosterNodeEngine(serverFactory);
        }

        public ICloudConsumerEngine CreateConsumerEngine()
        {
            return new AVSHosterConsumerEngine();
        }

        public CloudResourceUnit CalculateResourceForServiceSettings(IDictionary<string, string> serviceSettings, CloudCapabilityConfiguration capabilityConfiguration)
        {
            // Ignores serviceSettings: each service is sized at the configuration's
            // MaxResourceConsumptionPerNode, taken through Clone.
            return capabilityConfiguration.MaxResourceConsumptionPerNode.Clone();
        }

        public Dictionary<string, ParameterSpec<string>> CreateDefaultServiceSettings()
        {
            return new Dictionary<string, ParameterSpec<string>>();
        }

        public CloudCapabilityConfigurationSpec CreateDefaultCapabilityConfiguration()
        {
            // Second argument 1 where ASHoster gives 100; the other values are the same.
            return new CloudCapabilityConfigurationSpec(CAPABILITY_ID, 1, new CloudResourceUnit(100, 100, 0, 0), TimeSpan.FromMinutes(15));
        }

        public DomainPreinitialiseObject CreateDomainPreinitialiseObject()
        {
            return new DomainPreinitialiseObject();
        }

        public int GetPreemptiveNodes()
        {
            return 0;
        }
    }

    public class AVSHosterCapabilityManager : HosterBaseCapabilityManager
    {
        public override string CapabilityId { get { return AVSHosterCustomFactory.CAPABILITY_ID; } }
    }

    /// <summary>
    /// Takes a single type argument, the published contract, where ASHosterNodeEngine also names a
    /// callback contract.
    /// </summary>
    public class AVSHosterNodeEngine : HosterBaseCloudNodeEngine<IServerInfoWCF>
    {
        private readonly Func<IServerInfoWCF> serverFactory;
        private IServerInfoWCF server;

        public AVSHosterNodeEngine(Func<IServerInfoWCF> serverFactory)
        {
            this.serverFactory = serverFactory;
        }

        public override string CapabilityId { get { return AVSHosterCustomFactory.CAPABILITY_ID; } }

        /// <summary>
        /// The current UTC time on every read, so no time since last use builds up.
        /// </summary>
        public override DateTime LastUsageTime { get { return DateTime.UtcNow; } }

        /// <summary>
        /// The setup parameters and the domain object go unused, since serverFactory takes no
        /// input.
        /// </summary>
        protected override void setParameters(Dictionary<string, string> setupParameter, DomainPreinitialiseObject domainInitObject)
        {
        }

        protected override void getPublishedObject(Action<string> setInitMessage, out IServerInfoWCF wcfObject)
        {
            setInitMessage("Starting server");
            // Only this method sets server, so start has nothing left to do.
            server = serverFactory();
            wcfObject = server;
        }

        protected override void start(Action<string> setInitMessage)
        {
        }

        protected override void stop()
        {
            var disposable = server as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            // Cleared so GetNodeStatus reports "Stopped" from here until getPublishedObject runs
            // again.
            server = null;
        }

        public override string GetNodeStatus()
        {
            return server == null ? "Stopped" : "Running";
        }

        public override string GetLogRelativePath()
        {
            // No log path is offered for this node.
            return null;
        }
    }

    /// <summary>
    /// Only names the capability id, so these consumers pair with AVSHoster nodes.
    /// </summary>
    public class AVSHosterConsumerEngine : HosterBaseConsumerEngine<IServerInfoWCF>
    {
        public override string CapabilityId { get { return AVSHosterCustomFactory.CAPABILITY_ID; } }
    }
}
