/*
 * Defines the "ASHoster" cloud capability: the factory hands out a capability manager, a node
 * engine and a consumer engine, and each of them reports CAPABILITY_ID. The node engine keeps the
 * setup parameters given to setParameters and passes them to sessionFactory when
 * getPublishedObject is called, so setParameters has to run first or the factory receives null.
 * The session built there is the published object. stop disposes it when it is IDisposable and
 * clears it, and GetNodeStatus reads that field.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Cloud;
using R3.Avalanche.Cloud.HosterBaseComponents;
using R3.Avalanche.Engine.HosterBaseComponents;
using R3.Avalanche.Types;

namespace R3.Avalanche.Engine.AVSHosterComponents
{
    /// <summary>
    /// Cloud capability that hosts an active session: its node publishes the session's
    /// IActiveSessionWCF (with IActiveSessionListener callbacks) over WCF. The server side gives it
    /// the session to publish, built from the node's setup parameters (ASHosterServiceParameter).
    /// </summary>
    public class ASHosterCustomFactory : ICloudCustomFactory
    {
        public const string CAPABILITY_ID = "ASHoster";

        /// <summary>
        /// Null when the parameterless constructor was used; a node engine made by such a factory
        /// throws a NullReferenceException in getPublishedObject, so only factories given a
        /// delegate can run a node.
        /// </summary>
        private readonly Func<Dictionary<string, string>, IActiveSessionWCF> sessionFactory;

        public ASHosterCustomFactory()
        {
        }

        public ASHosterCustomFactory(Func<Dictionary<string, string>, IActiveSessionWCF> sessionFactory)
        {
            this.sessionFactory = sessionFactory;
        }

        public string CapabilityId
        {
            get { return CAPABILITY_ID; }
        }

        public ICloudCapabilityManager CreateCapabilityManager()
        {
            return new ASHosterCapabilityManager();
        }

        public ICloudNodeEngine CreateCloudNodeEngine()
        {
            return new ASHosterNodeEngine(sessionFactory);
        }

        public ICloudConsumerEngine CreateConsumerEngine()
        {
            return new ASHosterConsumerEngine();
        }

        public CloudResourceUnit CalculateResourceForServiceSettings(IDictionary<string, string> serviceSettings, CloudCapabilityConfiguration capabilityConfiguration)
        {
            // The same for every service whatever serviceSettings holds: the configuration's
            // MaxResourceConsumptionPerNode, taken through Clone.
            return capabilityConfiguration.MaxResourceConsumptionPerNode.Clone();
        }

        public Dictionary<string, ParameterSpec<string>> CreateDefaultServiceSettings()
        {
            return new Dictionary<string, ParameterSpec<string>>();
        }

        public CloudCapabilityConfigurationSpec CreateDefaultCapabilityConfiguration()
        {
            // Differs from the AVSHoster default only in the second argument, 100 here against 1
            // there.
            return new CloudCapabilityConfigurationSpec(CAPABILITY_ID, 100, new CloudResourceUnit(100, 100, 0, 0), TimeSpan.FromMinutes(15));
        }

        public DomainPreinitialiseObject CreateDomainPreinitialiseObject()
        {
            return new DomainPreinitialiseObject();
        }

        public int GetPreemptiveNodes()
        {
            // No nodes are asked for ahead of demand.
            return 0;
        }
    }

    public class ASHosterCapabilityManager : HosterBaseCapabilityManager
    {
        public override string CapabilityId { get { return ASHosterCustomFactory.CAPABILITY_ID; } }
    }

    public class ASHosterNodeEngine : HosterBaseCloudNodeEngine<IActiveSessionWCF, IActiveSessionListener>
    {
        private readonly Func<Dictionary<string, string>, IActiveSessionWCF> sessionFactory;
        /// <summary>
        /// Set by setParameters and read by getPublishedObject; it is the only state passed from
        /// the one to the other.
        /// </summary>
        private Dictionary<string, string> setupParameter;
        private IActiveSessionWCF session;

        public ASHosterNodeEngine(Func<Dictionary<string, string>, IActiveSessionWCF> sessionFactory)
        {
            this.sessionFactory = sessionFactory;
        }

        public override string CapabilityId { get { return ASHosterCustomFactory.CAPABILITY_ID; } }

        /// <summary>
        /// Each read gives the current UTC time, so the time since last use measured against it
        /// stays near zero.
        /// </summary>
        public override DateTime LastUsageTime { get { return DateTime.UtcNow; } }

        protected override void setParameters(Dictionary<string, string> setupParameter, DomainPreinitialiseObject domainInitObject)
        {
            this.setupParameter = setupParameter;
        }

        protected override void getPublishedObject(Action<string> setInitMessage, out IActiveSessionWCF wcfObject)
        {
            setInitMessage("Starting session");
            // Building the session here is the engine's only setup work, which is why start is
            // empty.
            session = sessionFactory(setupParameter);
            wcfObject = session;
        }

        protected override void start(Action<string> setInitMessage)
        {
        }

        protected override void stop()
        {
            // A session that isn't IDisposable is only dropped; clearing the field makes
            // GetNodeStatus report "Stopped" until getPublishedObject runs again.
            var disposable = session as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            session = null;
        }

        public override string GetNodeStatus()
        {
            return session == null ? "Stopped" : "Running";
        }

        public override string GetLogRelativePath()
        {
            // No log path is offered for this node.
            return null;
        }
    }

    /// <summary>
    /// Adds only the capability id, pairing this consumer with nodes of the same id; its type
    /// arguments match the node engine's published and callback contracts.
    /// </summary>
    public class ASHosterConsumerEngine : HosterBaseConsumerEngine<IActiveSessionWCF, IActiveSessionListener>
    {
        public override string CapabilityId { get { return ASHosterCustomFactory.CAPABILITY_ID; } }
    }
}
