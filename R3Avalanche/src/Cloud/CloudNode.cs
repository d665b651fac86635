/*
 * WCF service object for one cloud node; it hosts a single engine chosen by capability id and
 * keeps the node's lease up to date. Callers register factories, call Initialise with the
 * provision, then call Start. Start builds the engine, runs it and starts a background task. That
 * task recomputes nodeValidUntil from the engine's last use and reports the node through
 * reportingTarget. Shutdown goes through Dispose, which stops the task and the engine and raises
 * OnDispose on the thread pool. A single instance serves concurrent calls, so shared state is
 * guarded by sync.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CloudNode : ICloudNode, IDisposable
    {

        private readonly string nodeId;
        /// <summary>
        /// Filled by RegisterCustomFactory; a later factory with the same capability id replaces
        /// the earlier one.
        /// </summary>
        private Dictionary<string,ICloudCustomFactory> factoryPerCapabilityId;
        private DaemonManager daemonManager;
        private object sync;

        public event Action<string> OnCloudLogRequested;

        private ICloudNodeEngine chosenEngine;
        private string nodeManagerUniqueId;
        private string initMessage;
        public ICloudNodeReportingTarget reportingTarget;

        private bool isDisposed;
        private DateTime nodeValidUntil;
        private CloudNodeProvision nodeProvision;

        public CloudNode(string nodeManagerUniqueId, ICloudNodeReportingTarget reportingTarget)
        {
            nodeId = Guid.NewGuid().ToString();
            
            this.factoryPerCapabilityId = new Dictionary<string, ICloudCustomFactory>();
            this.sync = new object();
            // Stays at MaxValue until the first lease refresh computes a real expiry.
            this.nodeValidUntil = DateTime.MaxValue;

            using (new SpeedProfiler("CloudNodeInit1")) {
                this.reportingTarget = reportingTarget;
            }
            using (new SpeedProfiler("CloudNodeInit2")) {
                this.nodeManagerUniqueId = nodeManagerUniqueId;
            }
            using (new SpeedProfiler("CloudNodeInit3")) {
                init();
            }

        }

        private void init() {
            daemonManager = new DaemonManager(typeof(CloudNode).Name);
            // Scheduled every 30 s at first; refreshLeaseTime then reschedules the task itself.
            daemonManager.AddTask("refreshLeaseTime", refreshLeaseTime, CloudConstants.CLOUD_REFRESH_INTERVAL);
        }

        private void refreshLeaseTime() {
            // A local copy, so a concurrent dispose() that sets chosenEngine to null cannot cause
            // a null dereference between the check and the use.
            var chosenEngine1 = chosenEngine;
            if (chosenEngine1 != null) {
                DateTime lastUsageTime = DateTime.MinValue;
                try {
                    lastUsageTime = chosenEngine1.LastUsageTime;
                } catch (Exception e) {
                    Devel.CriticalWriteException(e);
                }
                nodeValidUntil = lastUsageTime + nodeProvision.ShutdownDelayAfterLastUsageTime;
                if (nodeValidUntil > DateTime.UtcNow) {
                    TimeSpan refreshInterval = nodeValidUntil - DateTime.UtcNow;
                    // Wakes 30 s before expiry but never sooner than 1 s. With 10 min left, the
                    // next run is in 570 s. With 20 s left, 20 000 − 30 000 ms is negative, so 1 s
                    // is used.
                    refreshInterval = TimeSpan.FromMilliseconds(Math.Max(refreshInterval.TotalMilliseconds - TimeSpan.FromSeconds(30).TotalMilliseconds, 1000));
                    daemonManager.ModifyTaskInterval("refreshLeaseTime", refreshInterval);
                } else {
                    // The lease has run out and no further refreshes are scheduled, but the node
                    // info is still saved once more below.
                    daemonManager.RemoveTask("refreshLeaseTime");
                }
                reportingTarget.SaveNodeInfo(nodeId);
            }
        }

        public String CloudServiceId
        {
            get {
                try {
                    // Needs Initialise to have set nodeProvision; any failure is logged and null
                    // is returned.
                    return nodeProvision.ServiceOwner.UniqueId;
                } catch (Exception e) {
                    Devel.CriticalWriteException(e);
                }
                return null;
            }
        }

        public string NodeId {
            get {
                return nodeId;
            }
        }

        public void LogCloudEvent(string description) {
            if (OnCloudLogRequested != null) {
                OnCloudLogRequested(description);
            }
        }

        public CloudNodeInformation GetNodeInformation(ServerAgentInfo parent)
        {
            // Before Start the engine-specific fields stay empty. nodeProvision is read without a
            // guard, so Initialise must have run first.
            lock (sync) {
                var customInformation = new Dictionary<string, string>();
                string capabilityId = "";
                string status = "";
                if (chosenEngine != null)
                {
                    customInformation = chosenEngine.CustomInformation;
                    capabilityId = chosenEngine.CapabilityId;
                    status = chosenEngine.GetNodeStatus();
                }
                
                string myIpAddress = NetworkUtils.GetMyIPAddress(null);
                // nodeManagerUniqueId fills the parameter that CloudNodeInformation stores as
                // InstanceTypeId.
                return new CloudNodeInformation(nodeId, myIpAddress, status, customInformation, nodeManagerUniqueId, capabilityId, nodeProvision.ProvisionId, isDisposed, initMessage, parent, nodeValidUntil);
            }
        }

        public void Dispose()
        {
            // This guard turns repeated Dispose calls into no-ops, so the shutdown report is sent
            // only once.
            if (isDisposed) {
                return;
            }
            isDisposed = true;
            try {
                if (reportingTarget != null) {
                    reportingTarget.HandleCloudNodeShutdown(nodeId);
                }
            } catch (Exception e) {
                Devel.CriticalWriteException(e);
            }
            dispose();
        }

        /// <summary>
        /// Stops the lease task and the engine under sync. Calling this method directly skips the
        /// isDisposed flag and the report to reportingTarget.
        /// </summary>
        public void dispose() {
            try {
                lock (sync) {
                    if (daemonManager != null) {
                        daemonManager.Stop();
                        daemonManager.Dispose();
                        daemonManager = null;
                    }
                    if (chosenEngine != null) {
                        try {
                            chosenEngine.Stop();
                            // Left set if Stop throws, since the assignment comes after the call.
                            chosenEngine = null;
                        } catch(Exception e) {
                            Devel.DebuggerBreak();
                            Devel.CriticalWriteException(e);
                        }
                    }
                }
            } catch(Exception e) {
                Devel.CriticalWriteException(e);
            }
            // Raised on the thread pool, outside the lock, so handlers run after cleanup and do
            // not block the caller.
            ThreadPoolInvoker.Queue(fireOnDispose);
        }

        private void fireOnDispose() {
            if (OnDispose != null) {
                OnDispose(this);
            }
            // Clearing the handlers means each subscriber is notified at most once.
            OnDispose = null;
        }

        public event Action<CloudNode> OnDispose;

        public void RegisterCustomFactory(ICloudCustomFactory factory) {
            lock (sync) {
                factoryPerCapabilityId[factory.CapabilityId] = factory;
            }
        }

        public ICloudNodeEngine Engine {
            get {
                return chosenEngine;
            }
        }

        public bool IsDisposed {
            get {
                return isDisposed;
            }
        }

        public void Initialise(CloudNodeProvision nodeProvision)
        {
            this.initMessage = CloudLibraryResources.InitialisationMessage;
            this.nodeProvision = nodeProvision;
        }

        public void Start(string capabilityId, Dictionary<string, string> setupParameter, DomainPreinitialiseObject domainPreinitialisedObject) {
            using (new SpeedProfiler("CloudNode.Start() - part 1")) {
                lock (sync) {
                    // A node takes one capability for its lifetime; a second Start throws.
                    if (chosenEngine != null) {
                        throw new ArgumentException("The capability of this node has been set.");
                    }
                }
            }

            using (new SpeedProfiler("CloudNodeInit4")) {
                if (factoryPerCapabilityId.ContainsKey(capabilityId)) {
                    ICloudNodeEngine newEngine;
                    using (new SpeedProfiler("CloudNode.CreateCustomAndInit")) {
                        newEngine = factoryPerCapabilityId[capabilityId].CreateCloudNodeEngine();
                        using (new SpeedProfiler("CloudNode.EngineInitialise()")) {
                            newEngine.Initialise(this, setupParameter, domainPreinitialisedObject);
                        }
                    }
                    using (new SpeedProfiler("CloudNode.CustomStart")) {
                        // While the engine's Start runs, its progress messages reach initMessage
                        // through handleSetInitMessage.
                        this.initMessage = CloudLibraryResources.StartingMessage;
                        newEngine.Start(handleSetInitMessage);
                    }
                    // Set only after the engine has started. If Initialise or Start fails, the
                    // node is left without an engine and daemonManager.Start is not reached.
                    chosenEngine = newEngine;
                    initMessage = CloudLibraryResources.ConnectingMessage;
                    daemonManager.Start();
                } else {
                    throw new ArgumentException(string.Format("Error: Unknown capabilityId = {0}", capabilityId));
                }
            }
        }

        private void handleSetInitMessage(string initMessage)
        {
            // Once Start has stored the engine, late progress messages are ignored, so
            // ConnectingMessage is not overwritten.
            if (chosenEngine != null) {
                return;
            }
            this.initMessage = initMessage;
        }

        public void NotifyShutdown()
        {
            // Queued so that the caller returns before the shutdown work runs.
            ThreadPoolInvoker.Queue(Dispose);
        }
    }
}
