/*
 * Pairs a cloud platform provider with an instance manager, sets the manager up against the
 * storage's session factory, and lists live server agents of this pairing's instance type.
 * Initialise must run before ActiveServerAgents, which reads the storage it sets. InstanceTypeId
 * and ActiveServerAgents both read Manager, so call them before Dispose.
 */
using System.Collections.Generic;
using NHibernate.Criterion;
using R3.Avalanche.Types;

namespace R3.Avalanche.Cloud
{
    public class InstanceManagerContainer: IInstanceManagerContainer
    {
        protected CloudManagement cloudManagement;
        protected ICloudStorage cloudStorage;

        protected object sync = new object();

        public InstanceManagerContainer(ICloudPlatformProvider provider, ICloudInstanceManager manager)
        {
            Provider = provider;
            Manager = manager;
        }
        
        public void Initialise(ICloudManagement cloudManagement, ICloudStorage cloudStorage, ICapabilityProvider capabilityProvider, bool forceStateless)
        {
            // The cast needs the concrete CloudManagement type; any other implementation throws
            // InvalidCastException here.
            this.cloudManagement = (CloudManagement)cloudManagement;
            this.cloudStorage = cloudStorage;
            Manager.Initialise(cloudStorage.SessionFactory, capabilityProvider, cloudManagement, forceStateless);
        }

        public ICloudInstanceManager Manager { get; private set; }
        public ICloudPlatformProvider Provider { get; private set; }

        public void Dispose()
        {
            if (Manager != null)
            {
                Manager.Dispose();
                // Clearing the reference makes a second Dispose call a no-op.
                Manager = null;
            }
        }
        
        // This needs to be consistent between versions, for upgrade purposes
        public string InstanceTypeId
        {
            get { return CloudLogic.GetInstanceTypeId(Provider 
                                                         .ProviderId,
                                                      Manager.ManagerId); }
        }

        public IList<ServerAgentInfo> ActiveServerAgents
        {
            get
            {
                // Each read opens its own session, and the using block closes it once List has
                // loaded the results.
                using (var session = cloudStorage.SessionFactory.OpenSession())
                {
                    var criteria = session.CreateCriteria<ServerAgentInfo>();
                    criteria.Add( CloudConstants.GetIsAliveCriterion() );
                    // Limits live agents to those recorded under this provider and manager
                    // pairing.
                    criteria.Add( Restrictions.Eq("InstanceTypeId", InstanceTypeId ));
                    return criteria.List<ServerAgentInfo>();
                }
            }
        }
    }
}
