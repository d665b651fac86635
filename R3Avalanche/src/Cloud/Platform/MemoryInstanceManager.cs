/*
 * Each requested server agent is created in this process with the session factory and cloud
 * management that Initialise stored, so Initialise must run before CreateNewInstance. Agents are
 * tracked in a list guarded by a lock on that list. Each agent is removed and disposed only once:
 * either when it raises OnShutdownRequested or when the manager itself is disposed, whichever
 * comes first.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud
{
    /// <summary>
    /// Starts each server agent cloud management asks for inside this process, reporting to the
    /// same cloud database and to this cloud management directly; an agent that asks to shut
    /// down is disposed.
    /// </summary>
    public class MemoryInstanceManager : ICloudInstanceManager
    {
        private readonly ICloudNodeRuntimeFactory cloudNodeRuntimeFactory;
        private readonly List<ServerAgent> serverAgents = new List<ServerAgent>();
        private ISessionFactory cloudSessionFactory;
        private ICloudManagement cloudManagement;

        public MemoryInstanceManager(ICloudNodeRuntimeFactory cloudNodeRuntimeFactory)
        {
            this.cloudNodeRuntimeFactory = cloudNodeRuntimeFactory;
        }

        public void Initialise(ISessionFactory cloudSessionFactory, ICapabilityProvider capabilityProvider, ICloudManagement cloudManagement, bool forceStateless)
        {
            this.cloudSessionFactory = cloudSessionFactory;
            this.cloudManagement = cloudManagement;
        }

        public string ManagerId
        {
            get { return CloudConstants.MEMORY_MANAGER_ID; }
        }

        public bool SupportInstanceCreation
        {
            get { return true; }
        }

        public int MaxInstances
        {
            get { return 1; }
        }

        public void CreateNewInstance(ISession session, ServerAgentProvision provision)
        {
            var serverAgent = new ServerAgent(CloudConstants.MemoryInstanceTypeId, cloudNodeRuntimeFactory, cloudSessionFactory);
            // The shutdown runs on the thread pool, so the agent's request returns before the
            // agent is disposed.
            serverAgent.OnShutdownRequested += () => ThreadPoolInvoker.Queue(() => shutdown(serverAgent));
            lock (serverAgents)
            {
                // The agent is listed before Initialize, so a shutdown requested during
                // initialisation still finds it.
                serverAgents.Add(serverAgent);
            }
            serverAgent.Initialize(cloudManagement);
        }

        private void shutdown(ServerAgent serverAgent)
        {
            lock (serverAgents)
            {
                // Remove returns false when Dispose or an earlier request already took the agent,
                // so that agent is not disposed a second time.
                if (!serverAgents.Remove(serverAgent))
                    return;
            }
            serverAgent.Dispose();
        }

        public CloudResourceUnit GetInstanceCapacity()
        {
            return new CloudResourceUnit(1000, 1000, 100, 1024);
        }

        public Dictionary<string, ParameterSpec<string>> CreateDefaultCustomParameters()
        {
            return new Dictionary<string, ParameterSpec<string>>();
        }

        public void PerformPeriodicMaintenance()
        {
        }

        public void Dispose()
        {
            List<ServerAgent> agents;
            lock (serverAgents)
            {
                // The list is copied and cleared under the lock and the agents are disposed
                // outside it; a shutdown queued afterwards finds nothing to remove.
                agents = new List<ServerAgent>(serverAgents);
                serverAgents.Clear();
            }
            agents.Foreach(agent => agent.Dispose());
        }
    }
}
