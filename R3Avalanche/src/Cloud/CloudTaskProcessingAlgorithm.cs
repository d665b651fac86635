/*
 * Runs one pass of cloud reconciliation over NHibernate-persisted state. It assigns instance types
 * to pending node provisions, grows or shrinks the pool of server-agent provisions to cover
 * pre-allocation buffers, and binds reported machines to provisions. It then places unallocated
 * nodes on agents with enough free resource, garbage-collects destroyed services and nodes, and
 * sends shutdown and creation requests to server agents. ProcessTaskQueue fixes the order of these
 * steps, all sharing one session, and each agent's FreeCloudResource is the shared ledger that
 * allocation subtracts from and node collection adds back to. Remote agent calls are queued to
 * pool threads after the related database changes commit.
 */
using System.Linq;
using System.ServiceModel;
using NHibernate;
using NHibernate.Criterion;
using R3.Avalanche.Cloud;
using R3.Avalanche.Cloud.CloudComponents;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace R3.Avalanche.Cloud
{
    //Failure of cloud provision creation can be divided to the following situations:
    // Temporary state - EX: Resource is not available in specific availability zone, try again later...
    // Permament fault - EX: AWS Cloud not initialized, should be handled manually.
    //                 Invalid AMI, should be corrected manually or automatically...


    internal static class CloudTaskProcessingAlgorithm
    {
        /// <summary>
        /// Central data is read once, so every step in this pass sees the same maintenance-mode
        /// flag. The order matters. Instance types are assigned first because allocation only picks
        /// node provisions with a non-null InstanceTypeId. Scaling runs before machine binding, so
        /// newly saved agent provisions can be matched in the same pass. Services are collected
        /// before nodes, so nodes whose owning service was just marked IsGarbageCollected are
        /// caught by gcDestroyedNodes right away. Notifications to agents come last, after all
        /// state for this pass is committed.
        /// </summary>
        internal static void ProcessTaskQueue(ISession session, CloudManagement cloudManagement, QueueLoggingHandler logger)
        {
            CloudCentralData centralData = CloudLogic.GetCloudCentralData(session);

            using (new SpeedProfiler("Sync0.1"))
            {
                // Without a recommended type this step leaves nodes untyped, and the allocation
                // step below then skips them until a later pass.
                assignCloudNodeProvisionInstanceTypeId(session, cloudManagement, logger);
            }

            using (new SpeedProfiler("Sync1"))
            {
                // Returns early in maintenance mode. Otherwise it either saves new agent
                // provisions or runs scale-down, never both in one pass.
                scaleServerAgentIfNeeded(session, cloudManagement, logger, centralData);
            }

            using (new SpeedProfiler("Sync2"))
            {
                // Also launches instances for provisions whose creation request has timed out, via
                // startupNewServerAgentIfNeeded.
                mapServerAgentProvisionToInformation(session, cloudManagement, logger);
            }

            using (new SpeedProfiler("Sync3"))
            {
                // Skipped in maintenance mode, so unallocated nodes wait until maintenance ends.
                allocateCloudNodeProvisionToServerAgent(session, cloudManagement, logger, centralData);
            }

            using (new SpeedProfiler("Sync3.5"))
            {
                // In maintenance mode scaling and allocation both return early, and active agents
                // are shut down here instead.
                if (centralData.IsMaintenanceModeEnabled)
                {
                    shutdownAllActiveServerAgent(session, cloudManagement, logger);
                }
            }

            using (new SpeedProfiler("Sync4"))
            {
                gcDestroyedServices(session, cloudManagement, logger);
            }

            using (new SpeedProfiler("Sync5"))
            {
                // Resource credited back to agents here is not used for allocation until the next
                // pass, because allocation already ran above.
                gcDestroyedNodes(session, logger);
            }

            using (new SpeedProfiler("Sync6"))
            {
                // Picks up provisions that garbage collection just flagged with ShutdownRequested,
                // as long as their LastShutdownRequested is older than CLOUD_TIMEOUT_THRESHOLD.
                notifyServerAgentToShutdownCloudNode(session, cloudManagement, logger);
            }

            using (new SpeedProfiler("Sync7"))
            {
                notifyServerAgentToCreateCloudNode(session, cloudManagement, logger);
            }
        }

        /// <summary>
        /// Each cleaner deletes its matching rows in its own transaction, so a failure in a later
        /// cleaner leaves earlier deletions committed. Only cleanCloudManagement catches
        /// exceptions; a throw in any other cleaner stops the rest. The log cleaners run after
        /// cleanServerAgentInfo, so logs of agents removed there are included in the same call.
        /// </summary>
        private static void cleanUpDestroyedEntities(ISession session, CloudManagement cloudManagement)
        {
            cleanCloudManagement(session);
            cleanCloudNodeProvision(session);
            cleanServerAgentProvision(session);
            cleanServerAgentInfo(session);
            cleanUtilisationLog(session);
            cleanCloudEventLog(session);
            cleanCloudNodeInformation(session);
            cleanCloudServiceData(session);
        }

        private static void cleanCloudNodeInformation(ISession session)
        {
            // Deletes node information rows flagged IsDestroyed. With no matches no transaction is
            // opened; the other cleaners follow the same pattern.
            ICriteria criteria = session.CreateCriteria<CloudNodeInformation>();
            criteria.Add(Restrictions.Eq("IsDestroyed", true));
            var foundEntities = criteria.List<CloudNodeInformation>();
            if (foundEntities.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foundEntities.Foreach(session.Delete);
                    trans.Commit();
                }
            }
        }

        private static void cleanCloudEventLog(ISession session)
        {
            // The subquery projects the id of every ServerAgentInfo, and event log rows whose
            // AgentId is not among them are deleted. A row with a null AgentId is not selected,
            // because SQL NOT IN yields unknown for null.
            var liveServers = DetachedCriteria.For<ServerAgentInfo>();
            liveServers.SetProjection(Projections.Id());
            ICriteria criteria = session.CreateCriteria<CloudEventLog>();
            criteria.Add(Subqueries.PropertyNotIn("AgentId", liveServers));
            var foundEntities = criteria.List<CloudEventLog>();
            if (foundEntities.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foundEntities.Foreach(session.Delete);
                    trans.Commit();
                }
            }
        }

        private static void cleanUtilisationLog(ISession session)
        {
            var liveServers = DetachedCriteria.For<ServerAgentInfo>();
            liveServers.SetProjection(Projections.Id());
            // Same orphan rule as the event log: utilisation rows are deleted once their AgentId
            // matches no ServerAgentInfo id.
            ICriteria criteria = session.CreateCriteria<UtilisationLog>();
            criteria.Add(Subqueries.PropertyNotIn("AgentId", liveServers));
            var foundEntities = criteria.List<UtilisationLog>();
            if (foundEntities.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foundEntities.Foreach(session.Delete);
                    trans.Commit();
                }
            }
        }

        private static void cleanServerAgentInfo(ISession session)
        {
            ICriteria criteria = session.CreateCriteria<ServerAgentInfo>();
            // Deletes agent info rows that fail the alive criterion from CloudConstants. Running
            // this before the log cleaners makes those agents' logs orphans in the same call.
            criteria.Add(notAliveCriterion());
            IList<ServerAgentInfo> foundList = criteria.List<ServerAgentInfo>();
            if (foundList.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foundList.Foreach(session.Delete);
                    trans.Commit();
                }
            }
        }

        private static void cleanServerAgentProvision(ISession session)
        {
            ICriteria criteria = session.CreateCriteria<ServerAgentProvision>();
            // The join on AgentInfo limits deletion to provisions bound to a machine that is not
            // alive. Provisions still waiting for a machine have a null AgentInfo and are kept.
            criteria.Add(Restrictions.IsNotNull("AgentInfo"));
            criteria.CreateCriteria("AgentInfo").Add(notAliveCriterion());
            IList<ServerAgentProvision> foundList = criteria.List<ServerAgentProvision>();
            if (foundList.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foundList.Foreach(session.Delete);
                    trans.Commit();
                }
            }
        }

        private static void cleanCloudServiceData(ISession session)
        {
            ICriteria criteria = session.CreateCriteria<CloudServiceData>();
            // Only services already marked IsGarbageCollected by gcDestroyedServices are deleted.
            // Marking and deletion are therefore separate steps.
            criteria.Add(Restrictions.Eq("IsGarbageCollected", true));
            IList<CloudServiceData> foundList = criteria.List<CloudServiceData>();
            if (foundList.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foundList.Foreach(session.Delete);
                    trans.Commit();
                }
            }
        }

        private static void cleanCloudNodeProvision(ISession session)
        {
            ICriteria criteria = session.CreateCriteria<CloudNodeProvision>();
            // Node provisions are deleted only after gcDestroyedNodes has marked them and credited
            // their resource back to the container.
            criteria.Add(Restrictions.Eq("IsGarbageCollected", true));
            IList<CloudNodeProvision> foundList = criteria.List<CloudNodeProvision>();
            if (foundList.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foundList.Foreach(session.Delete);
                    trans.Commit();
                }
            }
        }

        private static void cleanCloudManagement(ISession session)
        {
            ICriteria criteria = session.CreateCriteria<CloudManagementInfo>();
            criteria.Add(notAliveCriterion());
            IList<CloudManagementInfo> foundList = criteria.List<CloudManagementInfo>();
            if (foundList.Count > 0)
            {
                // The caught exception is logged through Devel.CriticalWriteException and
                // swallowed. The uncommitted transaction is disposed, which rolls it back in
                // NHibernate, and the remaining cleaners still run.
                try
                {
                    using (var trans = session.BeginTransaction())
                    {
                        foundList.Foreach(session.Delete);
                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    Devel.CriticalWriteException(ex);

                }
            }
        }

        private static AbstractCriterion notAliveCriterion()
        {
            // Negates the shared alive criterion, so "not alive" here is the complement of what
            // the other queries in this file treat as alive.
            return Restrictions.Not(CloudConstants.GetIsAliveCriterion());
        }

        /// <summary>
        /// Collects non-collected node provisions that match any of three rules. The first is that
        /// ExistingNode appears among the AgentIds of node information that has lapsed or is
        /// flagged IsDestroyed. The second is that a creation failure message is recorded. The
        /// third is that the owning service is garbage-collected.
        /// </summary>
        private static void gcDestroyedNodes(ISession session, QueueLoggingHandler logger)
        {
            var liveNodesCriteria = DetachedCriteria.For<CloudNodeInformation>();
            liveNodesCriteria.SetProjection(Projections.Property("AgentId"));
            // Keeps node information whose NodeValidUntil is earlier than now. Example:
            // NodeValidUntil at 10:00 and the current time 10:05 means the node is selected.
            liveNodesCriteria.Add(Restrictions.Lt("NodeValidUntil", DateTime.UtcNow));

            var markedShutdownNodes = DetachedCriteria.For<CloudNodeInformation>();
            markedShutdownNodes.SetProjection(Projections.Property("AgentId"));
            markedShutdownNodes.Add(Restrictions.Eq("IsDestroyed", true));

            var requestedNodeCriteria = DetachedCriteria.For<CloudNodeProvision>();
            requestedNodeCriteria.SetProjection(Projections.Property("ProvisionId"));
            requestedNodeCriteria.Add(Restrictions.Eq("IsGarbageCollected", false));
            // ExistingNode is compared against the AgentId projections of both subqueries, so
            // either a lapsed node or one marked destroyed qualifies its provision.
            requestedNodeCriteria.Add(Restrictions.Or(Subqueries.PropertyIn("ExistingNode", markedShutdownNodes), Subqueries.PropertyIn("ExistingNode", liveNodesCriteria)));


            var failingNodesCriteria = DetachedCriteria.For<CloudNodeProvision>();
            failingNodesCriteria.SetProjection(Projections.Property("ProvisionId"));
            failingNodesCriteria.Add(Restrictions.Eq("IsGarbageCollected", false));
            failingNodesCriteria.Add(Restrictions.IsNotNull("CreationFailureMessage"));

            var gcServiceNodeCriteria = DetachedCriteria.For<CloudNodeProvision>();
            gcServiceNodeCriteria.SetProjection(Projections.Property("ProvisionId"));
            gcServiceNodeCriteria.CreateCriteria("ServiceOwner").Add(Restrictions.Eq("IsGarbageCollected", true));

            AbstractCriterion _req = Subqueries.PropertyIn("ProvisionId", requestedNodeCriteria);
            AbstractCriterion _fail = Subqueries.PropertyIn("ProvisionId", failingNodesCriteria);
            // This subquery has no IsGarbageCollected filter of its own. The outer restriction
            // below stops already-collected provisions from being processed again.
            AbstractCriterion _gcService = Subqueries.PropertyIn("ProvisionId", gcServiceNodeCriteria);
            AbstractCriterion filter = Restrictions.Or(_req, _fail);
            filter = Restrictions.Or(filter, _gcService);

            ICriteria criteria = session.CreateCriteria<CloudNodeProvision>();
            // Because collected provisions are excluded here, each provision's UsedCloudResource
            // is credited back to its container at most once.
            criteria.Add(Restrictions.Eq("IsGarbageCollected", false));
            criteria.Add(filter);
            var foundNodes = criteria.List<CloudNodeProvision>();
            if (foundNodes.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foreach (var node in foundNodes)
                    {
                        // Setup parameters are cleared and the provision is flagged both for
                        // shutdown and as collected, so cleanCloudNodeProvision can later delete
                        // it.
                        node.SetupParameter.Clear();
                        // ShutdownRequested lets notifyServerAgentToShutdownCloudNode in the same
                        // pass message the agent, if the node info is not destroyed and the agent
                        // is alive.
                        node.ShutdownRequested = true;
                        node.IsGarbageCollected = true;
                        session.Update(node);
                        logger("Destroying node", new Dictionary<string, string>() { { "Node", node.ProvisionId.ToString() } });

                        CloudNodeInformation nodeInfo = node.ExistingNode;
                        if (nodeInfo != null)
                        {
                            nodeInfo.CustomInformation.Clear();
                            session.Update(nodeInfo);
                        }

                        ServerAgentProvision agentInfo = node.Container;
                        if (agentInfo != null)
                        {
                            // Returns the node's share to its agent. Example: the agent has 2 free
                            // units and the node used 1, so the agent ends with 3, which the next
                            // allocation pass can reuse.
                            agentInfo.FreeCloudResource.Add(node.UsedCloudResource);
                            session.Update(agentInfo);
                        }
                    }
                    // All collected nodes, node info updates and agent credits commit together, or
                    // none do.
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Marks non-collected services as destroyed and collected when any of three rules holds.
        /// The first is that the service is flagged IsDestroyed. The second is that no
        /// non-collected node provision names it as ServiceOwner. The third is that it has users
        /// but none of them is still uncollected. Every node provision owned by such a service is
        /// flagged for shutdown.
        /// </summary>
        private static void gcDestroyedServices(ISession session, CloudManagement cloudManagement, QueueLoggingHandler logger)
        {
            var nodeOwners = DetachedCriteria.For<CloudNodeProvision>();
            // Distinct owners of live node provisions. A service absent from this set has no node
            // provision left that is not garbage-collected.
            nodeOwners.SetProjection(Projections.Distinct(Projections.Property("ServiceOwner")));
            nodeOwners.Add(Restrictions.Eq("IsGarbageCollected", false));

            var invalidUsers = DetachedCriteria.For<CloudServiceData>();
            invalidUsers.SetProjection(Projections.Property("UniqueId"));
            invalidUsers.Add(Restrictions.Eq("IsGarbageCollected", false));
            // The inner join to UsedBy with an IsGarbageCollected false filter yields services
            // that have at least one user not yet collected.
            invalidUsers.CreateCriteria("UsedBy").Add(Restrictions.Eq("IsGarbageCollected", false));

            var nonOwner = DetachedCriteria.For<CloudServiceData>();
            nonOwner.SetProjection(Projections.Property("UniqueId"));
            nonOwner.Add(Restrictions.Eq("IsGarbageCollected", false));
            nonOwner.Add(Restrictions.IsEmpty("UsedBy"));

            // Example: UsedBy holds only collected user A, so the service is in neither subquery
            // and is selected. UsedBy is empty, so it is in nonOwner and not selected by this
            // rule. UsedBy holds collected A and uncollected B, so it is in invalidUsers and not
            // selected.
            var invalidService = Restrictions.Not(Restrictions.Or(Subqueries.PropertyIn("UniqueId",invalidUsers), Subqueries.PropertyIn("UniqueId",nonOwner)));
            var destroyedService = Restrictions.Eq("IsDestroyed", true);
            var noOwnerForService = Subqueries.PropertyNotIn("UniqueId", nodeOwners);

            AbstractCriterion filter = Restrictions.Or(destroyedService, noOwnerForService);
            filter = Restrictions.Or(filter, invalidService);

            ICriteria criteria = session.CreateCriteria<CloudServiceData>();
            criteria.Add(filter);
            criteria.Add(Restrictions.Eq("IsGarbageCollected", false));
            var foundServices = criteria.List<CloudServiceData>();
            if (foundServices.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foreach (var data in foundServices)
                    {
                        logger("Destroying cloud service", new Dictionary<string, string>() { { "Service", data.UniqueId }, { "ServiceType", data.CapabilityId } });
                        // Every node provision owned by the service is flagged for shutdown,
                        // including already-collected ones. gcDestroyedNodes later marks the
                        // uncollected ones as collected through their owner's flag.
                        var involvedProvisions = session.CreateCriteria<CloudNodeProvision>();
                        involvedProvisions.Add(Restrictions.Eq("ServiceOwner", data));
                        involvedProvisions.List<CloudNodeProvision>().Foreach(delegate(CloudNodeProvision prov)
                        {
                            prov.ShutdownRequested = true;
                            session.Update(prov);
                            logger("Destroying node - part of destroying cloud service", new Dictionary<string, string>() { { "Node", prov.ProvisionId.ToString() }, { "Service", data.UniqueId.ToString() } });
                        });

                        data.IsDestroyed = true;
                        data.IsGarbageCollected = true;
                        // The service status moves to Disposed with the ServiceDisposed message,
                        // in the same transaction as the flags above.
                        data.Status.SetMessage(CloudServiceState.Disposed, CloudMessageConstants.ServiceDisposed.ToString());
                        session.Update(data);
                    }
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Gives every node provision with a null InstanceTypeId the currently recommended type,
        /// whatever its other flags. Provisions that already have a type keep it even if the
        /// recommendation changes. With no recommendation nothing is assigned.
        /// </summary>
        private static void assignCloudNodeProvisionInstanceTypeId(ISession session, CloudManagement cloudManagement, QueueLoggingHandler logger)
        {
            var activeProvider = cloudManagement.GetRecommendedInstanceTypeId(session);
            if (string.IsNullOrEmpty(activeProvider))
            {
                return;
            }

            ICriteria criteria = session.CreateCriteria<CloudNodeProvision>();
            criteria.Add(Restrictions.IsNull("InstanceTypeId"));
            IList<CloudNodeProvision> nodes = criteria.List<CloudNodeProvision>();

            //each time is an operation
            if (nodes.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foreach (CloudNodeProvision node in nodes)
                    {
                        // All nodes in one pass get the same type string, read once before the
                        // loop.
                        node.InstanceTypeId = activeProvider;
                        session.Update(node);
                        logger("Assign platform provider", new Dictionary<string, string>() { { "Provider", node.InstanceTypeId }, { "Node", node.ProvisionId.ToString() } });
                    }
                    trans.Commit();
                }
            }
        }

        private static void shutdownAllActiveServerAgent(ISession session, CloudManagement cloudManagement, QueueLoggingHandler logger)
        {
            // Selects agents for maintenance shutdown: the memory instance type is excluded, and
            // only agents whose LastShutdownRequested is more than one minute in the past qualify.
            Action<ICriteria> serverAgentCriteria = delegate(ICriteria criteria)
            {
                criteria.Add(Restrictions.Not(Restrictions.Eq("InstanceTypeId", CloudConstants.MemoryInstanceTypeId)));
                criteria.Add(Restrictions.Lt("LastShutdownRequested", DateTime.UtcNow - TimeSpan.FromMinutes(1.0)));
            };

            // The provider filter is null here, so agents of every instance type are considered,
            // subject only to the custom criteria and the containsNodeOnly setting.
            var activeAgents = CloudLogic.GetAllValidServerAgentProvision(session, serverAgentProvider: null, containsNodeOnly: true, customCriteria: serverAgentCriteria);
            foreach (ServerAgentProvision serverAgent in activeAgents)
            {
                logger("Shutting down machine of server agent", new Dictionary<string, string>() { { "Server Agent", serverAgent.ProvisionId.ToString() } });
                CloudLogic.ShutdownServerAgent(session, serverAgent);
            }
        }

        /// <summary>
        /// Gathers node provisions to place. Orphans have no container, no existing node and a
        /// known type. The second group sits on a typed container whose bound machine fails the
        /// alive criterion. Each one is moved to a preferred agent, and a previous container gets
        /// the node's resource back. One transaction covers the whole batch.
        /// </summary>
        private static void allocateCloudNodeProvisionToServerAgent(ISession session, CloudManagement cloudManagement, QueueLoggingHandler logger, CloudCentralData centralData)
        {
            if (centralData.IsMaintenanceModeEnabled)
            {
                return;
            }

            ICriteria criteria = session.CreateCriteria<CloudNodeProvision>();
            criteria.Add(Restrictions.IsNull("Container"));
            criteria.Add(Restrictions.IsNull("ExistingNode"));
            criteria.Add(Restrictions.IsNotNull("InstanceTypeId"));

            IList<CloudNodeProvision> orphanedProvisionList = criteria.List<CloudNodeProvision>();

            // Limits the second group to provisions whose container has a machine bound and a type
            // set, and whose bound machine is not alive.
            Action<ICriteria> customCriteria = delegate(ICriteria _criteria)
            {
                ICriteria containerCriteria = _criteria.CreateCriteria("Container");
                containerCriteria.Add(Restrictions.IsNotNull("AgentInfo"));
                containerCriteria.Add(Restrictions.IsNotNull("InstanceTypeId"));
                containerCriteria.CreateCriteria("AgentInfo").Add(Restrictions.Not(CloudConstants.GetIsAliveCriterion()));
            };
            IList<CloudNodeProvision> assignedProvisionList = CloudLogic.GetValidCloudNodeProvisions(session, customCriteria, false);

            List<CloudNodeProvision> provisionList = new List<CloudNodeProvision>();
            provisionList.AddRange(orphanedProvisionList);
            provisionList.AddRange(assignedProvisionList);

            if (provisionList.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foreach (CloudNodeProvision nodeProvision in provisionList)
                    {
                        // Each Add, Substract and the lookup receives its own Clone() result,
                        // never the same unitToAllocate instance. Changes made on one agent's
                        // ledger therefore do not flow into another's.
                        CloudResourceUnit unitToAllocate = nodeProvision.UsedCloudResource.Clone();
                        ServerAgentProvision allocatedProvision = getPreferredServerAgent(session, unitToAllocate.Clone(), cloudManagement, nodeProvision.InstanceTypeId);

                        if (allocatedProvision != null)
                        {
                            // A non-null Container means the node came from the dead-agent group.
                            // Its resource is credited back first. Example: the old agent had 0
                            // free and the node uses 2, so the old agent ends with 2.
                            if (nodeProvision.Container != null)
                            {
                                var serverAgentProvision = nodeProvision.Container;
                                serverAgentProvision.FreeCloudResource.Add(unitToAllocate.Clone());
                                session.Update(serverAgentProvision);
                                logger("Disallocating node from obsoelete server agent", new Dictionary<string, string>() { { "Node", nodeProvision.ProvisionId.ToString() }, { "Old Server Agent", serverAgentProvision.ProvisionId.ToString() } });
                            }

                            var status = nodeProvision.ServiceOwner.Status;
                            // Only the Initialized state is advanced to Starting. Services already
                            // in other states keep their status.
                            if (status.State == CloudServiceState.Initialized)
                            {
                                status.SetMessage(CloudServiceState.Starting, CloudMessageConstants.AllocatingCloudResource.ToString());
                                session.Update(status);
                            }

                            nodeProvision.Container = allocatedProvision;
                            // DateTime.MinValue is older than any CLOUD_TIMEOUT_THRESHOLD cutoff,
                            // so notifyServerAgentToCreateCloudNode sends this node on its next
                            // run, possibly later in this same pass.
                            nodeProvision.LastRequestedTime = DateTime.MinValue;
                            session.Update(nodeProvision);
                            logger("Allocating node to server agent", new Dictionary<string, string>() { { "Node", nodeProvision.ProvisionId.ToString() }, { "Server Agent", allocatedProvision.ProvisionId.ToString() } });

                            // The chosen agent's ledger is reduced inside the loop, so later
                            // iterations that check this same session object see less free
                            // resource on it.
                            allocatedProvision.FreeCloudResource.Substract(unitToAllocate.Clone());
                            session.Update(allocatedProvision);
                        }
                    }
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// When new agents are planned they are saved and scale-down is skipped. When none are
        /// needed, the free-resource map left after buffer planning decides which idle agents to
        /// drop.
        /// </summary>
        private static void scaleServerAgentIfNeeded(ISession session, CloudManagement cloudManagement, QueueLoggingHandler logger, CloudCentralData centralData)
        {
            if (centralData.IsMaintenanceModeEnabled)
            {
                return;
            }

            Dictionary<ServerAgentProvision, CloudResourceUnit> finalFreeResourcePerServer;
            List<ServerAgentProvision> serverAgentToCreate = calculateNewServerAgentNeedToBeCreated(session, cloudManagement, out finalFreeResourcePerServer, logger);
            if (serverAgentToCreate.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foreach (ServerAgentProvision createdServerAgent in serverAgentToCreate)
                    {
                        // New provisions start without AgentInfo. A machine is bound to them by
                        // mapServerAgentProvisionToInformation, or one is launched once their
                        // request time qualifies.
                        session.Save(createdServerAgent);
                        logger("Creating server agent", new Dictionary<string, string>() { { "Server Agent", createdServerAgent.ProvisionId.ToString() } });
                    }
                    trans.Commit();
                }
            }
            else
            {
                scaleDownServerAgentIfNeeded(session, cloudManagement, finalFreeResourcePerServer, logger);
            }
        }

        private static Dictionary<ServerAgentProvision, CloudResourceUnit> calculateFreeResourcePerExistingServer(ISession session)
        {
            //Calculate FreeResourcePerServer
            Dictionary<ServerAgentProvision, CloudResourceUnit> freeResourcePerServer;
            using (new SpeedProfiler("Free Resource Per Server Calculation"))
            {
                // Memory-type agents are excluded, so they are never used for buffer planning nor
                // considered for scale-down.
                Action<ICriteria> customCriteria = delegate(ICriteria criteria)
                {
                    criteria.Add(Restrictions.Not(Restrictions.Eq("InstanceTypeId", CloudConstants.MemoryInstanceTypeId)));
                };
                // Maps each agent provision to a Clone() of its FreeCloudResource. Buffer planning
                // subtracts from these map values rather than from the provisions' own
                // FreeCloudResource property.
                freeResourcePerServer = CloudLogic.GetAllValidServerAgentProvision(session, customCriteria: customCriteria).ConvertToDictionary(prov => prov, prov => prov.FreeCloudResource.Clone());
            }
            return freeResourcePerServer;
        }

        private static void scaleDownServerAgentIfNeeded(ISession session, CloudManagement cloudManagement, Dictionary<ServerAgentProvision, CloudResourceUnit> freeResourceAfterPreAllocation, QueueLoggingHandler logger)
        {
            // Null means no recommended type could create instances, and then nothing is scaled
            // down.
            if (freeResourceAfterPreAllocation == null)
            {
                return;
            }

            List<ServerAgentProvision> disposableProvision;
            List<ServerAgentProvision> unallocatedSchedule;
            using (new SpeedProfiler("Calculating Disposable provision"))
            {
                //Cashe free resource since resource on agent might return modified.
                var finalFreeResourcePerServer = freeResourceAfterPreAllocation.Keys.Filter(provision => provision.MaxCloudResource.Equals(freeResourceAfterPreAllocation[provision]) && isServerAgentShutdownable(session, provision, cloudManagement));

                //Check if certain provision are not being given node yet, these will be disposible.
                disposableProvision = finalFreeResourcePerServer.Filter(provision => provision.AgentInfo != null);
                // An agent is a candidate when its remaining free resource still equals
                // MaxCloudResource after buffer planning and it is shutdownable. Unbound
                // candidates only pass isServerAgentShutdownable while ServerRequestedAt is still
                // SqlDateTime.MinValue, so provisions whose launch was already requested are not
                // cancelled.
                unallocatedSchedule = finalFreeResourcePerServer.Filter(provision => provision.AgentInfo == null);
            }

            if (unallocatedSchedule.Count > 0)
            {
                using (new SpeedProfiler("Disposing Unallocated provision"))
                {
                    using (var trans = session.BeginTransaction())
                    {
                        foreach (var provision in unallocatedSchedule)
                        {
                            logger("Cancelling server agent creation", new Dictionary<string, string>() { { "Server Agent", provision.ProvisionId.ToString() } });
                            // Unbound provisions have no machine yet, so deleting the row is
                            // enough to cancel them.
                            session.Delete(provision);
                        }
                        trans.Commit();
                    }
                }
            }

            if (disposableProvision.Count > 0)
            {
                using (new SpeedProfiler("Disposing allocated provision"))
                {
                    foreach (var provision in disposableProvision)
                    {
                        // The loop stops at the first provision whose last shutdown request was
                        // under one minute ago, and the rest of the list waits for a later pass.
                        // Example: a request 30 seconds ago hits the break.
                        if (DateTime.UtcNow - provision.LastShutdownRequested < TimeSpan.FromMinutes(1.0))
                        {
                            break;
                        }
                        logger("Shutting down machine of server agent", new Dictionary<string, string>() { { "Server Agent", provision.ProvisionId.ToString() } });
                        CloudLogic.ShutdownServerAgent(session, provision);
                    }
                }
            }
        }

        private static void refreshServerAgentResourceAllocationIfNeeded(ISession session, CloudManagement cloudManagement)
        {
            // Selects valid agents for which the criterion that NHibernateUtils.AddPropertyNotEq
            // builds over FreeCloudResource and MaxCloudResource holds. It then calls
            // RefreshCachedState on each inside one transaction, so their changes commit together.
            Action<ICriteria> customCriteria = delegate(ICriteria criteria)
            {
                var propertiesToIgnore = CloudResourceUnit.GetEqProperties();
                NHibernateUtils.AddPropertyNotEq(criteria, "FreeCloudResource", "MaxCloudResource", propertiesToIgnore);
            };
            IList<ServerAgentProvision> agentToCheck = CloudLogic.GetAllValidServerAgentProvision(session, customCriteria: customCriteria);
            using (var trans = session.BeginTransaction())
            {
                agentToCheck.Foreach(agent => agent.RefreshCachedState(session));
                trans.Commit();
            }
        }

        /// <summary>
        /// Looks up the instance configuration through the type's manager. The out parameters are
        /// discarded, and a Clone() of the configured Capacity is returned.
        /// </summary>
        private static CloudResourceUnit getAgentResourceCapacity(ISession session, string instanceTypeId, CloudManagement cloudManagement)
        {
            ICloudInstanceManager manager = getCloudInstanceManager(instanceTypeId, cloudManagement);
            Dictionary<string, ParameterSpec<string>> parameters;
            return CloudLogic.GetInstanceConfiguration(session, instanceTypeId, manager, out parameters).Capacity.Clone();
        }

        /// <summary>
        /// False when the provider cannot create instances. An unbound provision qualifies only if
        /// no launch was ever requested. A bound one qualifies once it has been idle for
        /// MIN_AGENT_IDLE_TIME_BEFORE_SHUTDOWN and no nodes are registered on it. Example: idle 5
        /// minutes against a 10-minute minimum gives false.
        /// </summary>
        private static bool isServerAgentShutdownable(ISession session, ServerAgentProvision provision, CloudManagement cloudManagement)
        {
            var provider = getCloudInstanceManager(provision.InstanceTypeId, cloudManagement);
            if (!provider.SupportInstanceCreation)
            {
                return false;
            }

            var agent = provision.AgentInfo;
            if (agent == null)
            {
                if (provision.ServerRequestedAt == SqlDateTime.MinValue.Value)
                {
                    return true;
                }
                return false;
            }

            if (DateTime.UtcNow - agent.LastIdleTimestamp < CloudConstants.MIN_AGENT_IDLE_TIME_BEFORE_SHUTDOWN)
            {
                return false;
            }

            if (CloudLogic.GetRegisteredNodes(session, agent).Count > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// First-fit planning of pre-allocation buffers. Each buffer goes to the first existing
        /// agent, then the first planned new agent, for which GreaterThan holds. Otherwise a new
        /// agent of the recommended type is planned. Example, treating resources as single numbers:
        /// capacity 4 and buffers [3, 3] with no agents give A at 4−3=1, then 1 is not greater than
        /// 3, so B at 4−3=1. Two agents are returned.
        /// </summary>
        private static List<ServerAgentProvision> calculateNewServerAgentNeedToBeCreated(ISession session, CloudManagement cloudManagement, out Dictionary<ServerAgentProvision, CloudResourceUnit> freeResourceAfterPreAllocation, QueueLoggingHandler logger)
        {
            //Calculate FreeResourcePerServer
            Dictionary<ServerAgentProvision, CloudResourceUnit> freeResourcePerServer = calculateFreeResourcePerExistingServer(session);

            string reccomendedInstanceTypeId;
            using (new SpeedProfiler("Scaling code "))
            {
                reccomendedInstanceTypeId = cloudManagement.GetRecommendedInstanceTypeId(session);
                if (!string.IsNullOrEmpty(reccomendedInstanceTypeId))
                {
                    var managerContainer = cloudManagement.GetInstanceManager(reccomendedInstanceTypeId);
                    // The recommendation is dropped unless its manager exists and supports
                    // instance creation. In that case no agents are planned and the out map is
                    // null.
                    if (!(managerContainer != null && managerContainer.Manager != null && managerContainer.Manager.SupportInstanceCreation))
                    {
                        reccomendedInstanceTypeId = null;
                    }
                }
            }
            
            if (string.IsNullOrEmpty(reccomendedInstanceTypeId))
            {
                freeResourceAfterPreAllocation = null;
                return new List<ServerAgentProvision>();
            }

            CloudResourceUnit newServerCapacity = getAgentResourceCapacity(session, reccomendedInstanceTypeId, cloudManagement);

            //Add more if scaling is needed.
            List<CloudResourceUnit> preAllocationBuffers = cloudManagement.GetPreAllocationBuffers(session);

            //Now time to loop over and see if we need to create more server agent to meet the pre-allocation demand...
            Dictionary<ServerAgentProvision, CloudResourceUnit> remainingPerfectServerAgentToCreate = new Dictionary<ServerAgentProvision, CloudResourceUnit>();
            foreach (CloudResourceUnit preAllocateRequirement in preAllocationBuffers)
            {
                bool foundAllocatorForPreAllocationBuffer = false;
                // The buffer is taken from the first existing agent in dictionary enumeration
                // order whose remaining value is greater. Only that map value is reduced.
                foreach (var kvp in freeResourcePerServer)
                {
                    var key = kvp.Key;
                    var value = kvp.Value;

                    if (value.GreaterThan(preAllocateRequirement))
                    {
                        value.Substract(preAllocateRequirement);
                        foundAllocatorForPreAllocationBuffer = true;
                        break;
                    }
                }

                foreach (var kvp in remainingPerfectServerAgentToCreate)
                {
                    var server = kvp.Key;
                    var value = kvp.Value;

                    // The found check sits inside the condition, so this loop takes nothing once
                    // an existing agent has absorbed the buffer.
                    if (!foundAllocatorForPreAllocationBuffer && value.GreaterThan(preAllocateRequirement))
                    {
                        value.Substract(preAllocateRequirement);
                        foundAllocatorForPreAllocationBuffer = true;
                        break;
                    }
                }

                if (!foundAllocatorForPreAllocationBuffer)
                {
                    var newServer = new ServerAgentProvision(reccomendedInstanceTypeId, newServerCapacity.Clone());
                    // The planning value is a Clone() of the new provision's FreeCloudResource, so
                    // the saved provision's own resource is not reduced by planning.
                    remainingPerfectServerAgentToCreate[newServer] = newServer.FreeCloudResource.Clone();
                    // A buffer that does not fit even an empty new agent still plans that agent
                    // but subtracts nothing, so a later buffer can use its full capacity.
                    if (remainingPerfectServerAgentToCreate[newServer].GreaterThan(preAllocateRequirement))
                    {
                        remainingPerfectServerAgentToCreate[newServer].Substract(preAllocateRequirement);
                    }
                }
            }

            // Only existing agents appear in the out map; agents planned in this call are not
            // included.
            freeResourceAfterPreAllocation = freeResourcePerServer;
            return new List<ServerAgentProvision>(remainingPerfectServerAgentToCreate.Keys);
        }

        private static ICloudInstanceManager getCloudInstanceManager(string instanceTypeId, CloudManagement cloudManagement)
        {
            // Returns the Manager held by the container that GetInstanceManager gives for this
            // type id.
            return cloudManagement.GetInstanceManager(instanceTypeId).Manager;
        }

        private static void mapServerAgentProvisionToInformation(ISession session, CloudManagement cloudManagement, QueueLoggingHandler logger)
        {
            // Each unassigned machine is bound to the first valid provision of its instance type.
            // If there is none, it is either shut down or given a new provision of its own. All
            // bindings commit in one transaction.
            IList<ServerAgentInfo> unassociatedMachines = CloudLogic.GetUnassignedServerAgentInfo(session);
            if (unassociatedMachines.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foreach (var machine in unassociatedMachines)
                    {
                        IList<ServerAgentProvision> provisions = CloudLogic.GetAllValidServerAgentProvision(session, machine.InstanceTypeId, containsNodeOnly: false);
                        if (provisions.Count > 0)
                        {
                            var availableProvision = provisions[0];
                            availableProvision.AgentInfo = machine;
                            session.Update(availableProvision);
                            logger("Assigning server agent to machine", new Dictionary<string, string>() { { "Server Agent", availableProvision.ProvisionId.ToString() }, { "Machine", machine.GatewayId.ToString() } });

                            //Cache the existance of the WCF Client up so later times are faster.
                            var local_agent_info = machine;
                            // Warms the proxy on a pool thread using a per-iteration copy of the
                            // machine reference, so the transaction is not held up by the network
                            // call.
                            ThreadPoolInvoker.Queue(delegate
                            {
                                initWCFCacheToServerAgent(local_agent_info);
                            });
                        }
                        else
                        {
                            // No provision wants this machine. If the provider can create
                            // instances, the machine is surplus and is shut down on a pool thread,
                            // which opens its own session if the machine cannot be reached.
                            // Otherwise it was started by hand and gets a new provision with its
                            // full capacity.
                            if (getCloudInstanceManager(machine.InstanceTypeId, cloudManagement).SupportInstanceCreation)
                            {
                                //A machine can be supported if it is at disposable state.
                                //It may also be in the proccess of shutting down to be re-created again.
                                var local_agent_info = machine;
                                // ISession is not thread-safe, so the pool thread is handed the
                                // factory rather than this session.
                                var session_factory = session.SessionFactory;
                                logger("Shutting down machine", new Dictionary<string, string>() { { "Machine", machine.GatewayId.ToString() } });
                                ThreadPoolInvoker.Queue(delegate
                                {
                                    CloudLogic.ShutdownServerAgent(session_factory, local_agent_info);
                                });
                            }
                            else
                            {
                                // A hand-started machine gets a provision with its type's full
                                // capacity, bound at once, so it never goes through the launch
                                // path.
                                CloudResourceUnit serverCapacity = getAgentResourceCapacity(session, machine.InstanceTypeId, cloudManagement);
                                ServerAgentProvision newProvision = new ServerAgentProvision(machine.InstanceTypeId, serverCapacity.Clone());
                                newProvision.AgentInfo = machine;
                                session.Save(newProvision);
                                logger("Creating server agent - due to manual machine startup", new Dictionary<string, string>() { { "Machine", machine.GatewayId.ToString() }, { "Server Agent", newProvision.ProvisionId.ToString() } });
                            }
                        }
                    }
                    trans.Commit();
                }
            }

            Action<ICriteria> customCriteria = delegate(ICriteria criteria)
            {
                // Provisions with ServerRequestedAt at or before now minus AGENT_CREATION_TIMEOUT
                // qualify, and that includes never-requested ones at SqlDateTime.MinValue.
                // Example: with a 10-minute timeout, a request at 10:00 is selected at 10:12.
                criteria.Add(Restrictions.Le("ServerRequestedAt", DateTime.UtcNow - CloudConstants.AGENT_CREATION_TIMEOUT));
            };

            var nonAssociatedProvisions = CloudLogic.GetAllValidServerAgentProvision(session, containsNodeOnly: false, customCriteria: customCriteria);
            foreach (ServerAgentProvision provision in nonAssociatedProvisions)
            {
                startupNewServerAgentIfNeeded(session, provision, cloudManagement);
            }
        }

        /// <summary>
        /// Creates and immediately disposes a proxy. Every exception is discarded, since this only
        /// prepares the cached client.
        /// </summary>
        private static void initWCFCacheToServerAgent(ServerAgentInfo localAgentInfo)
        {
            try
            {
                var factory = CloudLogic.GetServerAgent(localAgentInfo);
                using (factory.NewProxy())
                {
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// For each valid agent whose machine last connected to this cloud central's unique id,
        /// node provisions without an existing node and not requested within
        /// CLOUD_TIMEOUT_THRESHOLD are stamped and sent. Agents connected to a different central
        /// are skipped.
        /// </summary>
        private static void notifyServerAgentToCreateCloudNode(ISession session, CloudManagement cloudManagement, QueueLoggingHandler logger)
        {
            var serverAgentProvisions = CloudLogic.GetAllValidServerAgentProvision(session, containsNodeOnly: true);
            foreach (ServerAgentProvision serverAgentProvision in serverAgentProvisions)
            {
                if (serverAgentProvision.AgentInfo.LastConnectedCloudUniqueId != cloudManagement.CloudCentralUniqueId)
                {
                    continue;
                }

                Action<ICriteria> customCriteria = delegate(ICriteria criteria)
                {
                    criteria.Add(Restrictions.IsNull("ExistingNode"));
                    criteria.Add(Restrictions.Lt("LastRequestedTime", DateTime.UtcNow - CloudConstants.CLOUD_TIMEOUT_THRESHOLD));
                };

                var requiredProvisionList = CloudLogic.GetNodeProvisionForServerAgent(session, serverAgentProvision, customCriteria);
                if (requiredProvisionList.Count > 0)
                {
                    using (var trans = session.BeginTransaction())
                    {
                        // The entities were loaded through this session, so the commit flushes the
                        // new LastRequestedTime without an explicit Update. Committing before the
                        // remote call keeps them from being resent until the threshold passes.
                        requiredProvisionList.Foreach(prov => prov.LastRequestedTime = DateTime.UtcNow);
                        trans.Commit();
                    }

                    // The pool thread receives new CloudNodeProvision objects built from each
                    // entity, not the session-attached entities themselves.
                    CloudNodeProvision[] required_provisions = requiredProvisionList.ConvertAll(prov => new CloudNodeProvision(prov)).ToArray();
                    if (required_provisions.Length > 0)
                    {
                        ThreadPoolInvoker.Queue(delegate
                        {
                            requestProvisionCreation(cloudManagement, serverAgentProvision, required_provisions, logger);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread and logs the provision ids joined by commas, for example "12,15".
        /// A missing endpoint reports the agent as dead, and a FaultException marks the factory's
        /// channel as faulty. Other exceptions are not caught here.
        /// </summary>
        private static void requestProvisionCreation(CloudManagement cloudManagement, ServerAgentProvision server_agent_provision, CloudNodeProvision[] required_provisions, QueueLoggingHandler logger)
        {
            // A null array is replaced with an empty one, so the join and the remote call still
            // get an array.
            required_provisions = required_provisions ?? new CloudNodeProvision[0];
            var provision_ids = string.Join(",", required_provisions.Select(prov => prov.ProvisionId.ToString()));
            var server_agent_info = server_agent_provision.AgentInfo;

            logger("Creating node on server agent", new Dictionary<string, string>() { { "Server Agent", server_agent_provision.ProvisionId.ToString() }, { "Nodes", provision_ids } });

            WCFProxyFactory<IServerAgent> wcfFactory = null;
            try
            {
                wcfFactory = CloudLogic.GetServerAgent(server_agent_info);
                using (var proxy = wcfFactory.NewProxy())
                {
                    proxy.Object.RequestProvisionCreation(required_provisions);
                }
            }
            catch (EndpointNotFoundException)
            {
                logger("Server agent is detected as dead", new Dictionary<string, string>() { { "Server Agent", server_agent_provision.ProvisionId.ToString() } });
                cloudManagement.ReportServerAgentIsDead(server_agent_info);
            }
            catch (FaultException)
            {
                if (wcfFactory != null)
                {
                    wcfFactory.NotifyFaultyChannel();
                }
            }
        }

        /// <summary>
        /// Selects nodes flagged for shutdown whose last shutdown notice is older than
        /// CLOUD_TIMEOUT_THRESHOLD, whose node info is not destroyed, and whose container's machine
        /// is alive. The notice is resent each time the threshold passes until the node info is
        /// marked destroyed.
        /// </summary>
        private static void notifyServerAgentToShutdownCloudNode(ISession session, CloudManagement cloudManagement, QueueLoggingHandler logger)
        {
            ICriteria criteria = session.CreateCriteria<CloudNodeProvision>();
            criteria.Add(Restrictions.Eq("ShutdownRequested", true));
            criteria.Add(Restrictions.Lt("LastShutdownRequested", DateTime.UtcNow - CloudConstants.CLOUD_TIMEOUT_THRESHOLD));
            criteria.Add(Restrictions.IsNotNull("ExistingNode"));
            criteria.CreateCriteria("ExistingNode").Add(Restrictions.Eq("IsDestroyed", false));
            var containerCriteria = criteria.CreateCriteria("Container");
            containerCriteria.Add(Restrictions.IsNotNull("AgentInfo"));
            containerCriteria.CreateCriteria("AgentInfo").Add(CloudConstants.GetIsAliveCriterion());

            IList<CloudNodeProvision> foundList = criteria.List<CloudNodeProvision>();
            if (foundList.Count > 0)
            {
                using (var trans = session.BeginTransaction())
                {
                    foreach (var node in foundList)
                    {
                        // Stamping and committing before any remote call means a failed or slow
                        // notice is not repeated until the threshold elapses again.
                        node.LastShutdownRequested = DateTime.UtcNow;
                        session.Update(node);
                    }
                    trans.Commit();
                }

                foreach (var node in foundList)
                {
                    if (node != null)
                    {
                        var provision = node.Container;
                        var agent_info = provision.AgentInfo;
                        // The factory is obtained on the calling thread. Only proxy creation and
                        // the NotifyNodeShutdown call, keyed by the existing node's AgentId, run
                        // on the pool thread.
                        var factory = CloudLogic.GetServerAgent(agent_info);
                        ThreadPoolInvoker.Queue(delegate
                        {
                            try
                            {
                                using (var proxy = factory.NewProxy())
                                {
                                    logger("Shutting down node", new Dictionary<string, string>() { { "Node", node.ProvisionId.ToString() } });
                                    proxy.Object.NotifyNodeShutdown(node.ExistingNode.AgentId);
                                }
                            }
                            catch (NetworkDownException)
                            {
                                logger("Server agent is detected as dead", new Dictionary<string, string>() { { "Server Agent", provision.ProvisionId.ToString() } });
                                cloudManagement.ReportServerAgentIsDead(agent_info);
                            }
                        }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Launches an instance for an agent provision when its provider supports it, the
        /// MaxInstances cap allows it and the previous request has timed out. If creation fails,
        /// ServerRequestedAt is set back so a retry becomes eligible after a chosen interval.
        /// </summary>
        private static void startupNewServerAgentIfNeeded(ISession session, ServerAgentProvision provision, CloudManagement cloudManagement)
        {
            ICloudInstanceManager provider = getCloudInstanceManager(provision.InstanceTypeId, cloudManagement);

            //Check if provider actually support server agent creation
            if (provider == null || !provider.SupportInstanceCreation)
            {
                return;
            }

            // The MaxInstances cap is checked only for provisions never requested before;
            // provisions already past a first request skip it.
            if (provision.ServerRequestedAt == SqlDateTime.MinValue.Value)
            {
                //If maximum server is reached, do not create.
                int maximumAgent = provider.MaxInstances;
                int agentNumber = cloudManagement.GetNumberOfActiveAndPendingAgents(provision.InstanceTypeId);
                if (maximumAgent <= agentNumber)
                {
                    return;
                }
            }

            // For never-requested provisions SqlDateTime.MinValue plus the timeout is long past,
            // so this check lets them through.
            if (DateTime.UtcNow < provision.ServerRequestedAt + CloudConstants.AGENT_CREATION_TIMEOUT)
            {
                return;
            }

            //Update request time to avoid creating more machine than needed.
            //Have a miniumum time interval that only 1 cloud agent should be created, the interval start from when the request is issued.
            //No matter it is success or not, we will not create another until the time request expire
            using (var trans = session.BeginTransaction())
            {
                provision.ServerRequestedAt = DateTime.UtcNow;
                session.Update(provision);
                trans.Commit();
            }

            TimeSpan? retry_interval = null;
            try
            {
                // AgentCreationFailureSafeRetry selects the safe-retry interval. Any other
                // exception is logged and selects AGENT_CREATION_FAILED_RETRY_INTERVAL.
                provider.CreateNewInstance(session, provision);
            }
            catch (AgentCreationFailureSafeRetry)
            {
                //Can retry later. 
                retry_interval = CloudConstants.AGENT_CREATION_FAILED_SAFE_RETRY_INTERVAL;
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);

                //Cannot retry, set when TimeOut to be back in designated time.
                retry_interval = CloudConstants.AGENT_CREATION_FAILED_RETRY_INTERVAL;
            }

            if (retry_interval != null)
            {
                using (var trans = session.BeginTransaction())
                {
                    // Rewinds the request time so the provision qualifies again after
                    // retry_interval. Example: a 10-minute timeout, a 2-minute retry and a failure
                    // at 10:00 give 09:52. The check above and the ServerRequestedAt query in
                    // mapServerAgentProvisionToInformation both pass again from 10:02.
                    provision.ServerRequestedAt = (DateTime.UtcNow - CloudConstants.AGENT_CREATION_TIMEOUT) + retry_interval.Value;
                    session.Update(provision);
                    trans.Commit();
                }
            }

        }

        //CloudNodeProvision.UsedCloudResource is compared with the ServerAgentProvision.FreeCloudResource
        private static ServerAgentProvision getPreferredServerAgent(ISession session, CloudResourceUnit requiredResources, CloudManagement cloudManagement, string instanceTypeId)
        {
            // First tries agents with containsNodeOnly true, then with false, picking the first
            // one whose free resource is greater than required. If neither fits, a new provision
            // is saved within the caller's open transaction, so a provision is always returned.
            ServerAgentProvision result = CloudLogic.GetAllValidServerAgentProvision(session, instanceTypeId, true).FirstOrDefault(agent => canAgentHostNode(agent, requiredResources, session));
            if (result != null)
            {
                return result;
            }

            result = CloudLogic.GetAllValidServerAgentProvision(session, instanceTypeId, false).FirstOrDefault(agent => canAgentHostNode(agent, requiredResources, session));
            if (result != null)
            {
                return result;
            }
            
            // The new provision starts at its type's full capacity and has no machine; the caller
            // subtracts the node's resource from it.
            result = new ServerAgentProvision(instanceTypeId, getAgentResourceCapacity(session, instanceTypeId, cloudManagement));
            session.Save(result);

            return result;
        }

        /// <summary>
        /// Fit is decided only by FreeCloudResource.GreaterThan against the required resource. The
        /// instance type is passed to the queries in getPreferredServerAgent, not checked here.
        /// </summary>
        private static bool canAgentHostNode(ServerAgentProvision agent, CloudResourceUnit requiredResources, ISession session)
        {
            //NO need to check capacity since we are using same agent type, the resource allocated are just substraction from different.
            return agent.FreeCloudResource.GreaterThan(requiredResources);
        }
    }
}
