using System;
using System.Collections.Generic;
using NHibernate;
using R3.Avalanche.Types;

namespace R3.Avalanche.Cloud
{
    /// <summary>
    /// Server agents that run as their own program on this machine (the server agent service).
    /// They are started with the machine and register themselves in the cloud database under
    /// CloudConstants.StandaloneInstanceTypeId, so this manager starts none itself.
    /// </summary>
    public class ProgramInstanceManager : ICloudInstanceManager
    {
        public void Initialise(ISessionFactory cloudSessionFactory, ICapabilityProvider capabilityProvider, ICloudManagement cloudManagement, bool forceStateless)
        {
        }

        public string ManagerId
        {
            get { return CloudConstants.PROGRAM_MANAGER_ID; }
        }

        public bool SupportInstanceCreation
        {
            get { return false; }
        }

        public int MaxInstances
        {
            get { return 0; }
        }

        public void CreateNewInstance(ISession session, ServerAgentProvision provision)
        {
            throw new NotSupportedException(string.Format("The {0} agents start with their machine.", CloudConstants.SERVER_AGENT_SERVICE));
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
        }
    }
}
