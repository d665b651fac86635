/*
 * Base for per-capability managers that size the node provisions behind each cloud service, with
 * state kept through NHibernate sessions. Start stores the management, storage and factory handles
 * that later calls use, so it must run first. ExecuteAtomicAction loads every non-destroyed
 * service of this capability and calls the overridable refreshService on each inside one
 * transaction. Subclasses call ensureNumberNodeProvisions to grow or shrink a service, either by
 * flagging surplus provisions for shutdown or by asking cloudManagement for new nodes. The query
 * helpers select active, non-memory or creation-failed provisions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NHibernate;
using NHibernate.Criterion;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud.CloudComponents
{
    public abstract class CapabilityManagerBase : ICloudCapabilityManager
    {
        protected ICloudManagement cloudManagement;
        protected ICloudStorage cloudStorage;
        protected ICloudCustomFactory cloudCustomFactory;

        public abstract String CapabilityId { get; }
        public abstract bool RequireRefreshService { get; }

        public abstract void CreateCloudService(ISession session, CloudServiceData newCloudServiceData);

        public abstract void GetServiceInformation(ISession session, CloudServiceData serviceData, out IList<CloudNodeProvision> activeProvisions, out IList<CloudNodeProvision> creationFailedProvisions, out TimeSpan nextPoll);

        public virtual void Start(ICloudManagement cloudManagement, ICloudStorage cloudStorage, ICloudCustomFactory cloudCustomFactory)
        {
            this.cloudManagement = cloudManagement;
            this.cloudStorage = cloudStorage;
            this.cloudCustomFactory = cloudCustomFactory;
        }

        public virtual void Stop()
        {
        }

        /// <summary>
        /// Returns before opening a session when the subclass needs no refresh. Each service is
        /// refreshed and updated on its own; an exception for one service is logged and the loop
        /// moves on. A single commit then flushes all changes made in the session.
        /// </summary>
        public void ExecuteAtomicAction()
        {
            try
            {
                if (!RequireRefreshService) return;

                using (ISession session = cloudStorage.SessionFactory.OpenSession())
                {
                    ICriteria criteria = session.CreateCriteria<CloudServiceData>();

                    // Only services whose CapabilityId equals this manager's and that are not
                    // destroyed are refreshed.
                    criteria.Add(Restrictions.Eq("CapabilityId", CapabilityId));
                    criteria.Add(Restrictions.Eq("IsDestroyed", false));

                    IList<CloudServiceData> datas = criteria.List<CloudServiceData>();

                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        foreach (CloudServiceData data in datas)
                        {
                            try
                            {
                                refreshService(session, data);
                                session.Update(data);
                            }
                            catch (Exception ex)
                            {
                                Devel.CriticalWriteException(ex);
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Session, query or commit failures fall outside the per-service catch and are
                // rethrown to the caller.
                Devel.DebuggerBreak();
                throw ex;
            }

        }

        protected virtual void refreshService(ISession session, CloudServiceData data)
        {
        }

        /// <summary>
        /// A null or empty instanceTypeId adds no restriction, so every active provision of the
        /// service is returned.
        /// </summary>
        protected IList<CloudNodeProvision> getNodeProvisions(ISession session, CloudServiceData serviceData, String instanceTypeId)
        {
            Action<ICriteria> criteriaAction = criteria =>
            {
                if (!String.IsNullOrEmpty(instanceTypeId))
                {
                    criteria.Add(Restrictions.Eq("InstanceTypeId", instanceTypeId));
                }
            };

            return serviceData.GetActiveNodeProvisionsForServiceData(session, criteriaAction);
        }

        protected IList<CloudNodeProvision> getNonMemoryNodeProvisions(ISession session, CloudServiceData serviceData)
        {
            Action<ICriteria> criteriaAction = criteria =>
            {
                // Excludes the memory instance type; getUsedNodes falls back to memory nodes only
                // when this returns none.
                criteria.Add(Restrictions.Not(Restrictions.Eq("InstanceTypeId", CloudConstants.MemoryInstanceTypeId)));
            };

            return serviceData.GetActiveNodeProvisionsForServiceData(session, criteriaAction);
        }

        /// <summary>
        /// targetNumber is clamped to at least 1, so a service keeps or requests at least one node.
        /// Surplus is taken from the end of the used list. With 5 used and a target of 3, the loop
        /// flags indices 4 and 3 and numProvisioning is max(3-5,0)=0. With 2 used and a target of
        /// 3, nothing is flagged and one node is requested. Flagged nodes are only marked and
        /// updated in the session, and the copied setupParameters dictionary goes to every
        /// CreateNewNode call.
        /// </summary>
        protected void ensureNumberNodeProvisions(ISession session, CloudServiceData serviceData, int targetNumber, bool ignoreMemoryNodesIfPossible, IDictionary<String, String> nodeSetupParameters)
        {
            Dictionary<String, String> setupParameters = new Dictionary<string, string>(nodeSetupParameters);

            targetNumber = Math.Max(targetNumber, 1);

            IList<CloudNodeProvision> usedNodes = getUsedNodes(session, serviceData, ignoreMemoryNodesIfPossible);

            for (int i = usedNodes.Count; i > targetNumber; i--)
            { 
                CloudNodeProvision node = usedNodes[i - 1];
                node.ShutdownRequested = true;
                session.Update(node);
            }

            int numProvisioning = Math.Max(targetNumber - usedNodes.Count, 0);

            if (numProvisioning > 0)
            {
                for (int i = 0; i < numProvisioning; i++)
                {
                    cloudManagement.CreateNewNode(session, serviceData, setupParameters);
                }
            }
        }

        protected List<ServerAgentInfo> getActiveServerAgents()
        {
            return cloudManagement.GetActiveAgents();
        }

        /// <summary>
        /// Not limited to active provisions: every provision of the service with a non-null
        /// CreationFailureMessage is returned.
        /// </summary>
        protected IList<CloudNodeProvision> getCreationFailedNodes(ISession session, CloudServiceData serviceData)
        {
            ICriteria criteria = session.CreateCriteria<CloudNodeProvision>();
            criteria.Add(Restrictions.Eq("ServiceOwner", serviceData));
            criteria.Add(Restrictions.IsNotNull("CreationFailureMessage"));

            return criteria.List<CloudNodeProvision>();
        }

        /// <summary>
        /// With the flag set, memory-type nodes count only when the service has no other active
        /// nodes. For example, 2 non-memory nodes and 1 memory node yield the 2, while 0 non-memory
        /// nodes and 1 memory node yield the 1.
        /// </summary>
        protected IList<CloudNodeProvision> getUsedNodes(ISession session, CloudServiceData serviceData, bool ignoreMemoryNodesWhenPossible)
        {
            IList<CloudNodeProvision> usedNodes;
            if (ignoreMemoryNodesWhenPossible)
            {
                usedNodes = getNonMemoryNodeProvisions(session, serviceData);
                if (usedNodes.Count == 0) usedNodes = getNodeProvisions(session, serviceData, CloudConstants.MemoryInstanceTypeId);
            }
            else
            {
                usedNodes = getNodeProvisions(session, serviceData, null);
            }
            return usedNodes;
        }

    }
}
