/*
 * The factory gives every runtime it creates the same list of custom factories, and each runtime
 * later picks one of them by capability id. A runtime is driven in a set order. PreInitialise
 * stores the owning server agent. InitialisedDomainObject, or else Initialise itself, picks the
 * factory and builds the domain pre-initialise object. Initialise then creates the engine and the
 * node information, and Start runs the engine. Shutdown and Dispose both stop the engine through
 * one helper, which clears the engine first so it is stopped at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud
{
    /// <summary>
    /// Creates the runtimes a server agent runs its nodes in, one for each capability of the
    /// given factories.
    /// </summary>
    public class CloudNodeRuntimeFactory : ICloudNodeRuntimeFactory
    {
        private readonly List<ICloudCustomFactory> customFactories;

        public CloudNodeRuntimeFactory(params ICloudCustomFactory[] customFactories)
        {
            // Null entries passed in the params array are dropped, so later lookups by
            // CapabilityId never meet a null factory.
            this.customFactories = customFactories.Where(factory => factory != null).ToList();
        }

        public ICloudNodeRuntime CreateCloudNode()
        {
            return new CloudNodeRuntime(customFactories);
        }

        public List<string> GetAllCapabilityIds()
        {
            return customFactories.ConvertAll(factory => factory.CapabilityId);
        }

        public int GetPreemptiveNodesForCapabilityId(string capabilityId)
        {
            // First throws InvalidOperationException when no factory carries the capability id.
            return customFactories.First(factory => factory.CapabilityId == capabilityId).GetPreemptiveNodes();
        }
    }

    /// <summary>
    /// Runs one node in this application domain: the node engine of the provision's capability,
    /// which reports through the server agent that owns the runtime.
    /// </summary>
    public class CloudNodeRuntime : ICloudNodeRuntime, ICloudNode
    {
        private readonly List<ICloudCustomFactory> customFactories;
        private readonly string nodeId = Guid.NewGuid().ToString();
        private ServerAgent parent;
        private ICloudCustomFactory factory;
        private ICloudNodeEngine engine;
        private DomainPreinitialiseObject domainInitObject;
        private CloudNodeProvision provision;

        public CloudNodeRuntime(List<ICloudCustomFactory> customFactories)
        {
            this.customFactories = customFactories;
        }

        public void AppDomainInitialise(AppDomainHost appDomainHost)
        {
        }

        public void PreInitialise(ServerAgent parent, CapabilityProvider capabilityProvider)
        {
            this.parent = parent;
        }

        public void InitialisedDomainObject(string capabilityId)
        {
            // As in the factory, First throws when no factory carries this capability id.
            factory = customFactories.First(customFactory => customFactory.CapabilityId == capabilityId);
            // A factory that returns null still leaves a plain DomainPreinitialiseObject, so
            // Initialise always hands the engine one.
            domainInitObject = factory.CreateDomainPreinitialiseObject() ?? new DomainPreinitialiseObject();
        }

        public void Initialise(CloudNodeProvision provision)
        {
            // The factory is picked here only when InitialisedDomainObject has not already run;
            // PreInitialise must have run, because parent is read below.
            if (factory == null)
            {
                InitialisedDomainObject(provision.CapabilityId);
            }
            this.provision = provision;
            engine = factory.CreateCloudNodeEngine();
            var agentInfo = parent.GetInfo();
            NodeInfo = new CloudNodeInformation(nodeId, agentInfo.GatewayIP, null, null, provision.InstanceTypeId, provision.CapabilityId,
                provision.ProvisionId, false, null, agentInfo, DateTime.MaxValue);
            // The engine gets its own copy of the setup parameters, an empty one when the
            // provision has none, so entries it changes do not reach the provision.
            engine.Initialise(this, new Dictionary<string, string>(provision.SetupParameter ?? new Dictionary<string, string>()), domainInitObject);
        }

        public void Start()
        {
            // Messages the engine reports while starting land in NodeInfo.InitMessage; custom
            // information and status are read only after Start returns.
            engine.Start(message => NodeInfo.InitMessage = message);
            NodeInfo.CustomInformation = engine.CustomInformation;
            NodeInfo.Status = engine.GetNodeStatus();
        }

        public string AgentId
        {
            get { return nodeId; }
        }

        public string NodeId
        {
            get { return nodeId; }
        }

        public string CloudServiceId
        {
            // Null until Initialise has stored a provision, and also when that provision has no
            // service owner.
            get { return provision != null && provision.ServiceOwner != null ? provision.ServiceOwner.UniqueId : null; }
        }

        public CloudNodeInformation NodeInfo { get; private set; }

        public Control SyncInvoker
        {
            get { return null; }
        }

        public void LogCloudEvent(string description)
        {
            parent.LogCloudEvent(description);
        }

        /// <summary>
        /// Stops the engine, tells the cloud the node is gone and has the agent drop it.
        /// </summary>
        public void NotifyShutdown()
        {
            // The engine is stopped first, then the agent is told of the shutdown, and only then
            // that the node is disposed.
            stopEngine();
            parent.HandleCloudNodeShutdown(nodeId);
            parent.HandleCloudNodeDisposed(nodeId);
        }

        public void AssertValidNodeInfo()
        {
            if (IsDisposed || NodeInfo == null)
            {
                throw new InvalidOperationException(string.Format("Node {0} is not running.", nodeId));
            }
        }

        public bool IsDisposed { get; private set; }

        private void stopEngine()
        {
            var runningEngine = engine;
            // The field is cleared before Stop, so a later NotifyShutdown or Dispose finds null
            // and does not stop the same engine again.
            engine = null;
            if (runningEngine != null)
            {
                runningEngine.Stop();
            }
        }

        public void Dispose()
        {
            // A second Dispose returns at once; once IsDisposed is set, AssertValidNodeInfo
            // throws.
            if (IsDisposed)
                return;
            IsDisposed = true;
            stopEngine();
            if (domainInitObject != null)
            {
                domainInitObject.Dispose();
                domainInitObject = null;
            }
        }
    }
}
