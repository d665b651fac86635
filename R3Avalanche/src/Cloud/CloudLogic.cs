/*
 * Static helpers that manage server agents, node provisions and cloud services, using NHibernate
 * sessions for state and WCF proxies to reach agents. The query methods build Criteria with
 * ProvisionId subqueries that split provisions into allocated ones (linked to a live agent or an
 * undestroyed node) and unallocated ones. The capacity methods merge a factory's default
 * capability configuration with the stored one, then turn a service's resource needs into a node
 * count and a per-node share. The event handlers each run in a transaction and move a service's
 * status from Starting to CustomInitialisation to Running, or to Stopping. Health checks ping
 * agents, and an EndpointNotFoundException marks the agent as destroyed, which
 * RefreshServiceStatus can turn into destroyed nodes and a service shutdown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.Reflection;
using NHibernate.Cfg;
using NHibernate.Context;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Cloud.CloudComponents;

namespace R3.Avalanche.Cloud
{
	public static class CloudLogic
	{
        /// <summary>
        /// Looks up T by objectId in a new session and transaction, and saves a new T built with
        /// its parameterless constructor when none is found. objectId is used only for the lookup;
        /// a new instance gets whatever id its constructor and mapping give it. The session is
        /// closed on return, so the returned object is detached.
        /// </summary>
        public static T CreateObjectIfNotExists<T>(ICloudStorage cloudStorage, object objectId) where T : new()
        {
            T data;

            using (ISession session = cloudStorage.SessionFactory.OpenSession())
            {
                using (ITransaction t = session.BeginTransaction())
                {
                    data = (T)session.Get(typeof(T), objectId);
                    // Comparing with default(T) through Object.Equals covers null for reference
                    // types and the default value for value types.
                    if (Object.Equals(data, default(T)))
                    {
                        data = new T();
                        session.SaveOrUpdate(data);
                    }

                    t.Commit();
                }
            }

            return data;
        }

        /// <summary>
        /// Returns a proxy factory bound to the agent's gateway IP and WCF port. Callers open a
        /// proxy with NewProxy inside a using block, so each call gets a short-lived channel.
        /// </summary>
        public static WCFProxyFactory<IServerAgent> GetServerAgent(ServerAgentInfo active_agent)
        {
            return WCFClientBuilder.CreateProxy<IServerAgent>(active_agent.GatewayIP, active_agent.WCFGatewayPort, CloudConstants.CLOUD_NODE_GATEWAY_INTERFACE);
        }

        /// <summary>
        /// Limits the valid provisions to those whose Container is the given agent provision, then
        /// applies the optional extra filter. isAllocated is left null, so both fulfilled and
        /// unfulfilled provisions come back.
        /// </summary>
        public static IList<CloudNodeProvision> GetNodeProvisionForServerAgent(ISession session, ServerAgentProvision provision, Action<ICriteria> additional_filter)
        {
            return GetValidCloudNodeProvisions(session, (criteria) =>
            {
                criteria.Add(Restrictions.Eq("Container", provision));
                if (additional_filter != null)
                {
                    additional_filter(criteria);
                }
            });
        }

        /// <summary>
        /// Builds one Criteria query on CloudNodeProvision. Rows must not be garbage collected,
        /// must have no shutdown request and no creation failure message, and must have a
        /// ServiceOwner that is not destroyed. isAllocated then chooses unfulfilled rows (false),
        /// fulfilled rows (true) or either (null).
        /// </summary>
        public static IList<CloudNodeProvision> GetValidCloudNodeProvisions(ISession session, Action<ICriteria> criteriaFilter, bool? isAllocated = null)
        {
            // Subquery of ProvisionIds that have no node attached yet, meaning they are still
            // waiting to be fulfilled.
            var unfulfilled_provisions = DetachedCriteria.For<CloudNodeProvision>();
            unfulfilled_provisions.SetProjection(Projections.Property("ProvisionId"));
            unfulfilled_provisions.Add(Restrictions.IsNull("ExistingNode"));
            AbstractCriterion is_unfulfilled = Subqueries.PropertyIn("ProvisionId", unfulfilled_provisions);

            var fulfilledProvisions = DetachedCriteria.For<CloudNodeProvision>();
            fulfilledProvisions.SetProjection(Projections.Property("ProvisionId"));
            fulfilledProvisions.Add(Restrictions.IsNotNull("ExistingNode"));
            // CreateCriteria steps into the ExistingNode association, so the IsDestroyed test
            // below applies to the node and not to the provision. A provision whose node has been
            // destroyed matches neither subquery, so it is left out in every isAllocated mode.
            fulfilledProvisions = fulfilledProvisions.CreateCriteria("ExistingNode");
            fulfilledProvisions.Add(Restrictions.Eq("IsDestroyed", false));
            AbstractCriterion is_fulfilled = Subqueries.PropertyIn("ProvisionId", fulfilledProvisions);

            var criteria = session.CreateCriteria<CloudNodeProvision>();

            // Check for non garbage collected and non destroyed resources.
            criteria.Add(Restrictions.Eq("IsGarbageCollected", false));
            criteria.Add(Restrictions.Eq("ShutdownRequested", false));
            criteria.Add(Restrictions.IsNull("CreationFailureMessage"));

            // Check if we are retrieving allocated or unallocated nodes (or don't care because null).
            if (isAllocated == null)
            {
                // With no preference, a row passes if it is either unfulfilled or fulfilled by a
                // live node, which still excludes provisions whose node is destroyed.
                criteria.Add(Restrictions.Or(is_unfulfilled, is_fulfilled));
            }
            else if (isAllocated.Value)
            {
                criteria.Add(is_fulfilled);
            }
            else
            {
                criteria.Add(is_unfulfilled);
            }

            // The caller's filter runs on the root criteria before the ServiceOwner join is
            // created, so the property names it uses refer to CloudNodeProvision itself.
            if (criteriaFilter != null)
                criteriaFilter(criteria);

            // The sub-criteria joins ServiceOwner into the same query. Its restriction therefore
            // drops provisions whose owning service is destroyed, even though the list is read
            // from the root criteria.
            var service_data_filter = criteria.CreateCriteria("ServiceOwner");
            service_data_filter.Add(Restrictions.Eq("IsDestroyed", false));

            return criteria.List<CloudNodeProvision>();
        }

        /// <summary>
        /// Forwards instanceTypeId as the provider filter and isAllocated as containsNodeOnly, with
        /// no custom criteria.
        /// </summary>
        public static IList<ServerAgentProvision> GetAllValidServerAgentProvision(ISession session, string instanceTypeId, bool? isAllocated)
        {
            return GetAllValidServerAgentProvision(session, instanceTypeId, isAllocated, null);
        }

        /// <summary>
        /// Allocated means AgentInfo is set and the agent row passes
        /// CloudConstants.GetIsAliveCriterion; unallocated means AgentInfo is null. A provision
        /// whose agent fails the alive criterion matches neither subquery and is excluded in every
        /// mode. A null or empty provider skips the InstanceTypeId filter; otherwise both
        /// subqueries carry it, and the root query is limited to their ids.
        /// </summary>
        public static IList<ServerAgentProvision> GetAllValidServerAgentProvision(ISession session, string serverAgentProvider = null, bool? containsNodeOnly = null, Action<ICriteria> customCriteria = null)
        {
            var allocated_provision = DetachedCriteria.For<ServerAgentProvision>();
            allocated_provision.SetProjection(Projections.Property("ProvisionId"));
            if (!string.IsNullOrEmpty(serverAgentProvider))
            {
                allocated_provision.Add(Restrictions.Eq("InstanceTypeId", serverAgentProvider));
            }
            allocated_provision.Add(Restrictions.IsNotNull("AgentInfo"));
            // From here on the restrictions apply to the joined AgentInfo row rather than to the
            // provision.
            allocated_provision = allocated_provision.CreateCriteria("AgentInfo");
            allocated_provision.Add(CloudConstants.GetIsAliveCriterion());

            AbstractCriterion isAllocatedProvision = Subqueries.PropertyIn("ProvisionId", allocated_provision);

            var no_allocated_provision = DetachedCriteria.For<ServerAgentProvision>();
            no_allocated_provision.SetProjection(Projections.Property("ProvisionId"));
            if (!string.IsNullOrEmpty(serverAgentProvider))
            {
                no_allocated_provision.Add(Restrictions.Eq("InstanceTypeId", serverAgentProvider));
            }
            no_allocated_provision.Add(Restrictions.IsNull("AgentInfo"));
            AbstractCriterion isNotAllocatedProvision = Subqueries.PropertyIn("ProvisionId", no_allocated_provision);

            ICriteria criteria = session.CreateCriteria<ServerAgentProvision>();
            // A null containsNodeOnly accepts both kinds; true keeps only provisions with a live
            // agent, and false keeps only those without any agent.
            if (!containsNodeOnly.HasValue)
            {
                criteria.Add(Restrictions.Or(isAllocatedProvision, isNotAllocatedProvision));
            }
            else
            {
                if (containsNodeOnly.Value)
                {
                    criteria.Add(isAllocatedProvision);
                }
                else
                {
                    criteria.Add(isNotAllocatedProvision);
                }
            }

            // Newest provisions come first; customCriteria runs after this and can add further
            // ordering or limits.
            criteria.AddOrder(Order.Desc("CreatedAt"));

            // The custom callback receives the criteria after the allocation filter and ordering
            // are set, just before the list is executed.
            if (customCriteria != null)
            {
                customCriteria(criteria);
            }

            return criteria.List<ServerAgentProvision>();
        }

        /// <summary>
        /// Returns one independent copy of the per-node share for each required node, so callers
        /// can change one entry without touching the others. When zero nodes are needed the list is
        /// empty.
        /// </summary>
        public static List<CloudResourceUnit> GetResourceListRequiredForService(ISession session, ICloudCustomFactory cloudCustomFactory, IDictionary<string, string> serviceDescription)
        {
            CloudResourceUnit resourceConsumptionPerNode;
            // The out value is the per-node maximum, capped by the job's own need, as computed
            // below.
            var numberOfNodes = GetNumberOfNodesRequired(session, cloudCustomFactory, serviceDescription, out resourceConsumptionPerNode);
            var result = new List<CloudResourceUnit>();
            for (int i = 0; i < numberOfNodes; i++)
            {
                result.Add(resourceConsumptionPerNode.Clone());
            }
            return result;
        }

        /// <summary>
        /// For each resource (network in, network out, processor, memory) the job's need is divided
        /// by one node's maximum, and the largest ratio, rounded up, is the node count. For
        /// example, a job needing Processor 250 and MemoryInMB 3000 on nodes with a maximum of 100
        /// and 2048 gives 2.5 and about 1.46, so 3 nodes. resourceConsumptionPerNode then becomes
        /// min(100, 250) = 100 and min(2048, 3000) = 2048.
        /// </summary>
        public static int GetNumberOfNodesRequired(ISession session, ICloudCustomFactory cloudCustomFactory, IDictionary<string, string> serviceSettings, out CloudResourceUnit resourceConsumptionPerNode)
        {
            var config = GetCloudCapabilityConfiguration(session, cloudCustomFactory);
            var resourceConsumptionPerJob = cloudCustomFactory.CalculateResourceForServiceSettings(serviceSettings, config);
            // The clone is changed further down, so the stored configuration's maximum is never
            // altered.
            resourceConsumptionPerNode = config.MaxResourceConsumptionPerNode.Clone();

            double networkInNeed = 0;
            double networkOutNeed = 0;
            double processorNeed = 0;
            double memoryNeed = 0;

            // A ratio is only computed when the job actually needs that resource, so a zero node
            // maximum matters only for resources that are requested. A positive need over a zero
            // maximum gives Infinity, and a negative maximum gives a negative ratio; the checks
            // below reject both.
            if (resourceConsumptionPerJob.NetworkInKbps > 0)
            {
                networkInNeed = (double)resourceConsumptionPerJob.NetworkInKbps / (double)resourceConsumptionPerNode.NetworkInKbps;
            }

            if (resourceConsumptionPerJob.NetworkOutKbps > 0)
            {
                networkOutNeed = (double)resourceConsumptionPerJob.NetworkOutKbps / (double)resourceConsumptionPerNode.NetworkOutKbps;
            }

            if (resourceConsumptionPerJob.Processor > 0)
            {
                processorNeed = (double)resourceConsumptionPerJob.Processor / (double)resourceConsumptionPerNode.Processor;
            }

            if (resourceConsumptionPerJob.MemoryInMB > 0)
            {
                memoryNeed = (double)resourceConsumptionPerJob.MemoryInMB / (double)resourceConsumptionPerNode.MemoryInMB;
            }

            // Each resource is checked separately so the exception names the one whose
            // configuration is unusable.
            if (!isValidNodeNumber(networkInNeed))
            {
                throw new ArgumentException("The Network In resources required cannot be divided by the maximum Network resources for this type of node. Please ensure these values make sense and never result in a divide by zero situation");
            }
            if (!isValidNodeNumber(networkOutNeed))
            {
                throw new ArgumentException("The Network Out resources required cannot be divided by the maximum Network resources for this type of node. Please ensure these values make sense and never result in a divide by zero situation");
            }
            if (!isValidNodeNumber(processorNeed))
            {
                throw new ArgumentException("The Processor resources required cannot be divided by the maximum Processor resources for this type of node. Please ensure these values make sense and never result in a divide by zero situation");
            }
            if (!isValidNodeNumber(memoryNeed))
            {
                throw new ArgumentException("The Memory resources required cannot be divided by the maximum Memory resources for this type of node. Please ensure these values make sense and never result in a divide by zero situation");
            }

            // MathUtils.Max combines the four ratios; the most demanding resource decides how many
            // nodes are needed. If every ratio is 0 the result is 0 nodes.
            double resourceNeed = MathUtils.Max(networkInNeed, networkOutNeed, processorNeed, memoryNeed);

            resourceNeed = Math.Ceiling(resourceNeed);

            // The limit is compared against the rounded-up count. With a maximum of 3, a raw need
            // of 2.1 becomes 3 and passes, while 3.2 becomes 4 and throws.
            if (config.MaximumNumberNodes < resourceNeed)
                throw new ArgumentException("Number of nodes exceed maximum number of nodes.");

            // When the job needs less than one node's maximum of a resource, each node is only
            // assigned that smaller amount.
            resourceConsumptionPerNode.NetworkInKbps = Math.Min(resourceConsumptionPerNode.NetworkInKbps, resourceConsumptionPerJob.NetworkInKbps);
            resourceConsumptionPerNode.NetworkOutKbps = Math.Min(resourceConsumptionPerNode.NetworkOutKbps, resourceConsumptionPerJob.NetworkOutKbps);
            resourceConsumptionPerNode.Processor = Math.Min(resourceConsumptionPerNode.Processor, resourceConsumptionPerJob.Processor);
            resourceConsumptionPerNode.MemoryInMB = Math.Min(resourceConsumptionPerNode.MemoryInMB, resourceConsumptionPerJob.MemoryInMB);

            // Ceiling has already made the value whole, so the cast removes no fraction.
            return (int)resourceNeed;
        }

        /// <summary>
        /// Zero counts as valid, since a resource the job does not use yields 0; infinity, NaN and
        /// negative ratios do not.
        /// </summary>
        private static bool isValidNodeNumber(double numberOfNodes)
        {
            return !(double.IsInfinity(numberOfNodes) || double.IsNaN(numberOfNodes) || numberOfNodes < 0);
        }

        /// <summary>
        /// Convenience overload for callers that only need the merged configuration and not the
        /// editor dictionaries.
        /// </summary>
        public static CloudCapabilityConfiguration GetCloudCapabilityConfiguration(ISession session, ICloudCustomFactory cloudCustomFactory)
        {
            Dictionary<string, ParameterSpec<string>> editorServicePreferences;
            Dictionary<string, ParameterSpec<CloudResourceUnit>> editorConsumptionPerActivity;
            return GetCloudCapabilityConfiguration(session, cloudCustomFactory, out editorServicePreferences, out editorConsumptionPerActivity);
        }

        /// <summary>
        /// Starts from the factory's defaults, stamps the factory's CapabilityId, and lets a stored
        /// configuration with that id override them. Both parameter maps are then synchronised with
        /// the defaults. The editor dictionaries come back holding the default keys with the
        /// effective values filled in.
        /// </summary>
        public static CloudCapabilityConfiguration GetCloudCapabilityConfiguration(ISession session, ICloudCustomFactory cloudCustomFactory,
            out Dictionary<string, ParameterSpec<string>> editorServicePreferences,
            out Dictionary<string, ParameterSpec<CloudResourceUnit>> editorConsumptionPerActivity)
        {
            var defaultConfig = cloudCustomFactory.CreateDefaultCapabilityConfiguration();
            var config = defaultConfig.CreateConfiguration();
            config.CapabilityId = cloudCustomFactory.CapabilityId;
            var storedConfig = session.Get<CloudCapabilityConfiguration>(cloudCustomFactory.CapabilityId);
            if(storedConfig != null)
            {
                config.OverrideConfiguration(storedConfig);
            }

            // Sync back and fore the actual available values with the default ones.
            editorServicePreferences = new Dictionary<string, ParameterSpec<string>>(defaultConfig.GlobalServicePreferences ?? new Dictionary<string, ParameterSpec<string>>());
            // New dictionaries are built so that the sync step cannot add or remove keys in the
            // default configuration's own dictionaries; a null default becomes an empty map.
            editorConsumptionPerActivity = new Dictionary<string, ParameterSpec<CloudResourceUnit>>(defaultConfig.ResourceConsumptionPerActivity ?? new Dictionary<string, ParameterSpec<CloudResourceUnit>>());

            // After syncing, the config's dictionaries gain any default keys they lacked, and the
            // editor entries show the config's current values.
            syncStoredAndEditorParameters(config.GlobalServicePreferences, editorServicePreferences);
            syncStoredAndEditorParameters(config.ResourceConsumptionPerActivity, editorConsumptionPerActivity);

            return config;
        }

        /// <summary>
        /// Reduces each ParameterSpec to its plain Value under the same key.
        /// </summary>
        public static Dictionary<string, string> GetServiceSettings(Dictionary<string, ParameterSpec<string>> serviceSettings)
        {
            return serviceSettings.ConvertToDictionary(
                (pair) => pair.Key,
                (pair) => pair.Value.Value
                );
        }

        /// <summary>
        /// Rejects a new configuration if any existing reservation for this capability produces an
        /// invalid resource unit under it. It also rejects a maximum node count below 1 and any
        /// invalid per-activity consumption. Checks run in that order, and the first failing
        /// AssertValid or the ArgumentException ends the call.
        /// </summary>
        public static void EnsureConfigurationValid(ISession session, ICloudCustomFactory customFactory, CloudCapabilityConfiguration configuration)
        {
            var criteria = session.CreateCriteria<CapabilityResourceReservation>();
            criteria.Add(Restrictions.Eq("CapabilityId", customFactory.CapabilityId));

            var reservations = criteria.List<CapabilityResourceReservation>();
            foreach (var resevation in reservations)
            {
                customFactory.CalculateResourceForServiceSettings(resevation.ServiceSettings, configuration).AssertValid();
            }

            // Zero is rejected as well as negatives; a zero maximum would make
            // GetNumberOfNodesRequired fail for any service needing a node.
            if (configuration.MaximumNumberNodes <= 0)
                throw new ArgumentException("Maximum number of nodes must be positive.");

            configuration.ResourceConsumptionPerActivity.Foreach((pair) =>
            {
                pair.Value.AssertValid();
            });
        }

        /// <summary>
        /// Joins the two ids with a dot, for example "p1" and "m2" give "p1.m2".
        /// </summary>
        public static string GetInstanceTypeId(string providerId, string instanceManagerId)
        {
            return string.Format("{0}.{1}", providerId, instanceManagerId);
        }

        /// <summary>
        /// Returns the stored configuration for the instance type, with its custom parameters
        /// merged with the manager's defaults. When nothing is stored, it builds a new
        /// configuration from the manager's capacity and default parameter values. This method does
        /// not save that new object.
        /// </summary>
        public static InstanceManagerConfiguration GetInstanceConfiguration(ISession session, string instanceTypeId, ICloudInstanceManager manager, out Dictionary<string, ParameterSpec<string>> editorParameters)
        {
            // A manager that returns no defaults gets an empty map, so the sync and conversion
            // below need no null checks.
            editorParameters = manager.CreateDefaultCustomParameters() ?? new Dictionary<string, ParameterSpec<string>>();

            var config = session.Get<InstanceManagerConfiguration>(instanceTypeId);
            if (config != null)
            {
                syncStoredAndEditorParameters(config.CustomParameters, editorParameters);
                return config;
            }

            config = new InstanceManagerConfiguration(instanceTypeId);
            config.Capacity = manager.GetInstanceCapacity();
            config.CustomParameters = editorParameters.ConvertToDictionary(
                (pair) => pair.Key,
                (pair) => pair.Value.Value
                );

            return config;
        }

        /// <summary>
        /// Two-way merge done in place. Default keys missing from stored_params are added with
        /// their default values, and then each editor entry that shares a key with stored_params
        /// takes the stored value. For example, stored {a: 1} and editor {a: 0, b: 5} end as stored
        /// {a: 1, b: 5}, with editor a set to 1. Keys found only in stored_params never appear in
        /// the editor map.
        /// </summary>
        private static void syncStoredAndEditorParameters<T>(IDictionary<string, T> stored_params, Dictionary<string, ParameterSpec<T>> editor_params)
        {
            // Add values which were not available in stored preferences but which are available in the default ones.
            foreach (var pair in editor_params)
            {
                if (!stored_params.ContainsKey(pair.Key))
                {
                    stored_params[pair.Key] = pair.Value.Value;
                }
            }

            // Add stored values into the editor value.
            foreach (var pair in stored_params)
            {
				// The first loop has already copied default values into stored_params, so for
				// those keys this assignment writes back the same value.
				if (editor_params.ContainsKey(pair.Key))
				{
					editor_params[pair.Key].Value = pair.Value;
				}
            }
        }

        /// <summary>
        /// Finds every provision linked to this agent, newest first, and returns the newest one, or
        /// null when the agent is linked to none.
        /// </summary>
        public static ServerAgentProvision GetAssignedAgentProvision(ISession session, ServerAgentInfo serverAgentInfo)
        {
            var agent_info_criteria = session.CreateCriteria<ServerAgentProvision>();
            agent_info_criteria.Add(Restrictions.Eq("AgentInfo", serverAgentInfo));
            agent_info_criteria.AddOrder(Order.Desc("CreatedAt"));
            var provisions = agent_info_criteria.List<ServerAgentProvision>();
            if (provisions.Count > 0)
            {
                return provisions[0];
            }

            return null;
        }

        /// <summary>
        /// Returns alive agents whose GatewayId is not referenced by any provision's AgentInfo,
        /// meaning agents that no provision has claimed.
        /// </summary>
        public static IList<ServerAgentInfo> GetUnassignedServerAgentInfo(ISession session)
        {
            var assigned_agent_info = DetachedCriteria.For<ServerAgentProvision>();
            assigned_agent_info.SetProjection(Projections.Property("AgentInfo"));
            // Null AgentInfo values are excluded because a NOT IN test whose list holds a NULL
            // matches no rows in SQL, which would make the result empty.
            assigned_agent_info.Add(Restrictions.IsNotNull("AgentInfo"));

            var criteria = session.CreateCriteria<ServerAgentInfo>();
            criteria.Add(CloudConstants.GetIsAliveCriterion());
            criteria.Add(Subqueries.PropertyNotIn("GatewayId", assigned_agent_info));

            return criteria.List<ServerAgentInfo>();
        }

        /// <summary>
        /// The lookup session is closed before the shutdown call, which may open its own session to
        /// record a dead agent.
        /// </summary>
        public static void ShutdownServerAgent(ISessionFactory sessionFactory, string agentId)
        {
            ServerAgentInfo info;
            using (var session = sessionFactory.OpenSession())
            {
                info = session.Get<ServerAgentInfo>(agentId);
            }

            ShutdownServerAgent(sessionFactory, info);
        }

        /// <summary>
        /// Asks the agent over WCF to shut down. If its endpoint cannot be reached, the agent is
        /// marked destroyed in a fresh session instead. Any other exception reaches the caller.
        /// </summary>
        public static void ShutdownServerAgent(ISessionFactory sessionFactory, ServerAgentInfo agentInfo)
        {
			try
			{
				using (var proxy = GetServerAgent(agentInfo).NewProxy())
				{
					proxy.Object.RequestShutdown();
				}
			}
			catch (System.ServiceModel.EndpointNotFoundException)
			{
				using (var session = sessionFactory.OpenSession())
				{
					ReportServerAgentIsDead(agentInfo, session);
				}
			}
        }

        /// <summary>
        /// Pings the agent and marks it destroyed in the same session when the endpoint cannot be
        /// reached; other WCF failures propagate.
        /// </summary>
        public static void RefreshStatus(ISessionFactory sessionFactory, string agentId)
        {
            using (var session = sessionFactory.OpenSession())
            {
                var info = session.Get<ServerAgentInfo>(agentId);
				try
				{
					using (var proxy = GetServerAgent(info).NewProxy())
					{
						proxy.Object.Ping();
					}
				}
				catch (System.ServiceModel.EndpointNotFoundException)
				{
					ReportServerAgentIsDead(info, session);
				}
            }
        }

        /// <summary>
        /// Saves the agent only if the cloud id it last connected to matches this database's
        /// CloudCentralData.UniqueId; otherwise it throws without writing. The central data row
        /// must already exist, and GetCloudCentralData is the method here that creates it.
        /// </summary>
        public static void SaveServerAgentInfo(ISessionFactory sessionFactory, ServerAgentInfo serverAgentInfo)
        {
            try
            {
                using (var session = sessionFactory.OpenSession())
                {
                    CloudCentralData central_data = session.Get<CloudCentralData>(CloudCentralData.SINGLETON_ID);
                    if (serverAgentInfo.LastConnectedCloudUniqueId != central_data.UniqueId)
                        throw new ArgumentException("Invalid CloudId");

                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        session.SaveOrUpdate(serverAgentInfo);
                        transaction.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs in two separate sessions. The first commits the node information on its own, so it
        /// is saved even if the provision step fails. The second moves the owning service from
        /// CustomInitialisation to Running and clears the provision's setup parameters. When no
        /// provision matches RelatedProvisionId, only the node information is saved.
        /// </summary>
        public static void HandleCloudNodeIsReady(ISessionFactory sessionFactory, CloudNodeInformation cloudInfo)
        {
            using (ISession session = sessionFactory.OpenSession())
            {
                using (ITransaction t = session.BeginTransaction())
                {
                    session.SaveOrUpdate(cloudInfo);
                    t.Commit();
                }
            }

            using (ISession session = sessionFactory.OpenSession())
            {
                // Search provision
                var provision = session.Get<CloudNodeProvision>(cloudInfo.RelatedProvisionId);
                if (provision != null)
                {
                    using (ITransaction t = session.BeginTransaction())
                    {
                        var service_data = provision.ServiceOwner;
                        var status = service_data.Status;
                        if (status.State == CloudServiceState.CustomInitialisation)
                        {
                            status.SetMessage(CloudServiceState.Running, CloudMessageConstants.RunningCustomTask.ToString());
                            session.Update(status);
                        }

                        // Remove configurations from provision
                        provision.SetupParameter.Clear();
                        // After Evict the provision is detached, and Update reattaches it so the
                        // whole entity, including the cleared SetupParameter collection, is
                        // written at commit.
                        session.Evict(provision);

                        session.Update(provision);
                        t.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the caller's session and a single transaction. It attaches the node to its
        /// provision and moves the service from Starting to CustomInitialisation. Any exception is
        /// rethrown, and the transaction is disposed without commit, so nothing from this call is
        /// kept.
        /// </summary>
        public static void HandleCloudNodeInitialising(ISession session, CloudNodeInformation nodeInformation)
        {
            using (ITransaction t = session.BeginTransaction())
            {
				try
				{
					var provision = session.Get<CloudNodeProvision>(nodeInformation.RelatedProvisionId);
					if (provision != null)
					{
                        // A provision holds at most one node, so a second node for an already
                        // fulfilled provision is refused.
                        if (provision.ExistingNode != null)
                        {
                            Devel.DebuggerBreak();
                            throw new ArgumentException("Unable to assign this node information to fulfilled provision.");
                        }
						// The node object is evicted first so SaveOrUpdate treats it as a detached
						// instance. If the session already tracks another instance with the same
						// id, SaveOrUpdate can throw, and Merge then copies this object's state
						// onto the tracked one.
						session.Evict(nodeInformation);
						try
						{
							session.SaveOrUpdate(nodeInformation);
						}
						catch (Exception)
						{
							session.Merge(nodeInformation);
						}

						// Linking the node here moves the provision from the unfulfilled to the
						// fulfilled set used by GetValidCloudNodeProvisions.
						provision.ExistingNode = nodeInformation;
						session.Update(provision);

						var serviceData = provision.ServiceOwner;
						var status = serviceData.Status;
						// The status only moves forward from Starting, so a service already in a
						// later state is not set back.
						if (status.State == CloudServiceState.Starting)
						{
							status.SetMessage(CloudServiceState.CustomInitialisation, CloudMessageConstants.RunningCustomTask.ToString());
							session.Update(status);
						}
					}

					t.Commit();
				}
				catch(Exception e)
				{
					Devel.DebuggerBreak();
					throw e;
				}
            }
        }

        /// <summary>
        /// Load fetches the agent row by GatewayId through the caller's session, and the destroyed
        /// flag is committed in its own transaction. This excludes the agent from the alive and
        /// provision queries above only insofar as those filter on IsDestroyed.
        /// </summary>
        public static void ReportServerAgentIsDead(ServerAgentInfo agentInfo, ISession session)
        {
            using (ITransaction t = session.BeginTransaction())
            {
                ServerAgentInfo dbAgentInfo = session.Load<ServerAgentInfo>(agentInfo.GatewayId);
                dbAgentInfo.IsDestroyed = true;
                session.Update(dbAgentInfo);
                t.Commit();
            }
        }

        /// <summary>
        /// Maps every requested service id to whether an undestroyed CloudServiceData with that
        /// UniqueId exists; ids with no row map to false. A null or empty set returns an empty map
        /// without touching the database. Failures are logged, trigger a debugger break, and are
        /// rethrown.
        /// </summary>
        public static Dictionary<string, bool> IsServiceActive(ISessionFactory sessionFactory, Set<string> requestedServiceIds)
        {
            try
            {
                requestedServiceIds = requestedServiceIds ?? new Set<string>();
                if (requestedServiceIds.Count == 0)
                {
                    return new Dictionary<string, bool>();
                }

                using (var session = sessionFactory.OpenSession())
                {
                    var criteria = session.CreateCriteria<CloudServiceData>();
                    // The OR chain built here is null for an empty set, which is why the empty
                    // case returns earlier.
                    var serviceSelection = getServicesSelection(requestedServiceIds);
                    criteria.Add(serviceSelection);
                    criteria.Add(Restrictions.Eq("IsDestroyed", false));
                    criteria.SetProjection(Projections.Property("UniqueId"));

                    var active_services = criteria.List<string>();

                    // Each requested key is looked up in the projected list of active ids, so
                    // every requested id appears in the result exactly once.
                    return requestedServiceIds.ConvertToDictionary(key => key, key => active_services.Contains(key));
                }
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
                Devel.DebuggerBreak();
                throw ex;
            }
        }

        /// <summary>
        /// Chains one equality per id with OR. For ids a, b and c the result is ((a OR b) OR c).
        /// </summary>
        private static AbstractCriterion getServicesSelection(Set<string> serviceIds)
        {
            AbstractCriterion criterion = null;
            foreach (var id in serviceIds)
            {
                var newCriterion = Restrictions.Eq("UniqueId", id);
                if (criterion == null)
                {
                    criterion = newCriterion;
                    continue;
                }
                criterion = Restrictions.Or(criterion, newCriterion);
            }
            return criterion;
        }

        /// <summary>
        /// Marks the service as destroyed and moves its status to Stopping unless it is already
        /// Stopping or Disposed. An unknown id returns without committing anything. IsDestroyed is
        /// set on an entity loaded in this session, so it is flushed at commit without an explicit
        /// Update.
        /// </summary>
        public static void ShutdownService(ISessionFactory sessionFactory, string serviceId)
        {
            Devel.LogInfo("Shutting down service with id {0}", serviceId);
            using (var session = sessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    var service = session.Get<CloudServiceData>(serviceId);
                    if (service == null)
                        return;

                    var status = service.Status;
                    if (status.State != CloudServiceState.Stopping && status.State != CloudServiceState.Disposed)
                    {
                        status.SetMessage(CloudServiceState.Stopping, CloudMessageConstants.StoppingService.ToString());
                        session.Update(status);
                    }

                    service.IsDestroyed = true;

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Pings every agent that hosts an allocated node of the service. Nodes on unreachable
        /// agents, and those agents, are marked destroyed. The service is then shut down if all of
        /// its agents proved dead and no unallocated provision is still pending. A service id with
        /// no row does nothing.
        /// </summary>
        public static void RefreshServiceStatus(ISessionFactory sessionFactory, string cloudServiceId)
        {
            bool service_should_be_destroyed = false;

            using (ISession session = sessionFactory.OpenSession())
            {
                var service_data = session.Get<CloudServiceData>(cloudServiceId);
                if (service_data == null)
                {
                    // Service is no more, do not need to refresh anything.
                }
                else
                {
                    // Shared filter so both provision queries below only see this service's
                    // provisions.
                    Action<ICriteria> criteria_add = (criteria) =>
                    {
                        criteria.Add(Restrictions.Eq("ServiceOwner", service_data));
                    };

                    // Retrieve allocated nodes.
                    var allocated_provisions = GetValidCloudNodeProvisions(session, criteria_add, true);

                    // Check if agent is running.
                    var dead_agents = new List<ServerAgentProvision>();
                    // Groups the fulfilled provisions by their containing agent provision, so each
                    // agent is pinged once however many nodes it hosts.
                    var grouped_allocated_provisions = StructureUtils.GroupBy(allocated_provisions, (node) => node.Container);
                    // Agents are pinged in parallel. Only EndpointNotFoundException counts as
                    // dead; any other error is logged and the agent is treated as alive.
                    ParallelUtils.ForEach(grouped_allocated_provisions.Keys, (agent) =>
                    {
                        var active_agent = GetServerAgent(agent.AgentInfo);
                        try
                        {
                            using (var connection_agent = active_agent.NewProxy())
                            {
                                connection_agent.Object.Ping();
                            }
                        }
                        catch (System.ServiceModel.EndpointNotFoundException)
                        {
                            // The parallel callbacks share dead_agents, so additions are
                            // serialised with a lock.
                            lock (dead_agents)
                            {
                                dead_agents.Add(agent);
                            }
                        }
                        catch (Exception ex)
                        {
                            Devel.CriticalWriteException(ex);
                        }
                    });

                    // Update state of nodes for the dead agents.
                    if (dead_agents.Count > 0)
                    {
                        // All dead agents and their nodes are updated in one transaction, so
                        // either all of them are marked destroyed or none are.
                        using (var transaction = session.BeginTransaction())
                        {
                            foreach (var dead_agent in dead_agents)
                            {
                                // The same agent object is the dictionary key, so this gets back
                                // exactly the provisions that were grouped under it.
                                var nodes = grouped_allocated_provisions[dead_agent];
                                foreach (var node_provision in nodes)
                                {
                                    var registered_node = node_provision.ExistingNode;
                                    if (registered_node != null)
                                    {
                                        registered_node.IsDestroyed = true;
                                        session.Update(registered_node);
                                    }
                                }

                                var agent_info = dead_agent.AgentInfo;
                                agent_info.IsDestroyed = true;
                                session.Update(agent_info);
                            }

                            transaction.Commit();
                        }
                    }

                    // Retrieve allocated and unallocated nodes.
                    var all_provisions = GetValidCloudNodeProvisions(session, criteria_add, false);

                    // Check if the service should have been shutdown.
                    service_should_be_destroyed = (grouped_allocated_provisions.Count == dead_agents.Count) && grouped_allocated_provisions.Count > 0 && all_provisions.Count == 0;
                }
            }

            // With the false flag the second query returns only unfulfilled provisions. Shutdown
            // needs at least one agent group, every group's agent to be dead, and none of those
            // provisions left. For example, two agents both unreachable and no pending provision
            // trigger it, while one reachable agent or one pending provision prevents it.
            // ShutdownService runs after this session is closed and opens its own.
            if (service_should_be_destroyed)
            {
                ShutdownService(sessionFactory, cloudServiceId);
            }
        }

        /// <summary>
        /// Returns the alive management entry with the newest LastUpdateTimestamp, or null when
        /// none is alive. The session is closed before returning, so the entity comes back
        /// detached.
        /// </summary>
        public static CloudManagementInfo GetRandomActiveCloudManagement(ISessionFactory sessionFactory)
        {
            using (ISession session = sessionFactory.OpenSession())
            {
                var criteria = session.CreateCriteria<CloudManagementInfo>();
                criteria.Add(CloudConstants.GetIsAliveCriterion());
                criteria.SetMaxResults(1);
                criteria.AddOrder(Order.Desc("LastUpdateTimestamp"));
                var agents = criteria.List<CloudManagementInfo>();
                if (agents.Count > 0)
                {
                    return agents[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the cloud session factory from the mapping assemblies in CLOUD_ASSEMBLIES,
        /// passing the remaining arguments as fixed values.
        /// </summary>
        public static ISessionFactory CreateCloudSessionFactory(IDatabaseConfigurationInfo nhdbConfiguration)
        {
            return NHibernateUtils.CreateSessionFactory(nhdbConfiguration, false, false, CLOUD_ASSEMBLIES, null, "_avcloud_", true);
        }

        /// <summary>
        /// An empty Guid means no reservation: both the result and editorParameters are null.
        /// Otherwise the reservation's CapabilityId selects the factory whose default service
        /// settings are merged with the stored ones.
        /// </summary>
        public static CapabilityResourceReservation GetResourceReservation(ISession session, Func<string, ICloudCustomFactory> customFactoryPerCapabilityId, Guid reservationId, out Dictionary<string, ParameterSpec<string>> editorParameters)
        {
            if (reservationId != Guid.Empty)
            {
                var reservation = session.Get<CapabilityResourceReservation>(reservationId);
                var factory = customFactoryPerCapabilityId(reservation.CapabilityId);
                editorParameters = factory.CreateDefaultServiceSettings();
                syncStoredAndEditorParameters(reservation.ServiceSettings, editorParameters);
                return reservation;
            }

            editorParameters = null;
            return null;
        }

        //! This function should only be used for testing and debug.
        public static void ClearAllCloudTemp(ISession session)
        {
            // All listed tables are cleared inside one transaction, so the clear is committed as a
            // single unit.
            using (var transaction = session.BeginTransaction())
            {
                NHibernateUtils.ClearTable(session,
                    typeof(AtomicActionLicensorData),
                    typeof(CloudManagementInfo),
                    typeof(CloudNodeProvision),
                    typeof(ServerAgentProvision),
                    typeof(ServerAgentInfo),
                    typeof(UtilisationLog),
                    typeof(CloudEventLog),
                    typeof(CloudNodeInformation),
                    typeof(CloudServiceData));
                transaction.Commit();
            }
        }

        /// <summary>
        /// Returns the nodes registered under this agent that are not yet destroyed.
        /// </summary>
        public static IList<CloudNodeInformation> GetRegisteredNodes(ISession session, ServerAgentInfo agentInfo)
        {
            return session.QueryOver<CloudNodeInformation>().Where(x => x.Parent == agentInfo && !x.IsDestroyed).List<CloudNodeInformation>();
        }

        /// <summary>
        /// Returns every management entry that passes the alive criterion, in no particular order.
        /// </summary>
        public static IList<CloudManagementInfo> GetActiveCloudManagements(ISession session)
        {
            var criteria = session.CreateCriteria<CloudManagementInfo>();
            criteria.Add(CloudConstants.GetIsAliveCriterion());
            return criteria.List<CloudManagementInfo>();
        }

        /// <summary>
        /// Gets or creates the singleton row. A new row receives a fresh random UniqueId, which
        /// SaveServerAgentInfo later compares against each agent's LastConnectedCloudUniqueId.
        /// </summary>
        public static CloudCentralData GetCloudCentralData(ISession session)
        {
            var data = session.Get<CloudCentralData>(CloudCentralData.SINGLETON_ID);
            if (data == null)
            {
                data = new CloudCentralData();

                data.UniqueId = Guid.NewGuid();
                using (ITransaction transaction = session.BeginTransaction())
                {
                    session.Save(data);
                    transaction.Commit();
                }
            }

            return data;
        }

        /// <summary>
        /// Throttles shutdown requests to one per minute per agent provision; for example, a
        /// request made 40 seconds after the last one returns without doing anything. Otherwise the
        /// new request time is committed first, and the WCF shutdown is queued to run on the thread
        /// pool.
        /// </summary>
        public static void ShutdownServerAgent(ISession session, ServerAgentProvision serverAgentProvision)
        {
            var shutdown_timeout = TimeSpan.FromMinutes(1);
            var time_since_last_request = DateTime.UtcNow - serverAgentProvision.LastShutdownRequested;
            if (time_since_last_request < shutdown_timeout)
                return;

            using (ITransaction t = session.BeginTransaction())
            {
                serverAgentProvision.LastShutdownRequested = DateTime.UtcNow;
                session.Update(serverAgentProvision);
                t.Commit();
            }

            var agent_info = serverAgentProvision.AgentInfo;
            var session_factory = session.SessionFactory;
            // The queued work captures the session factory and agent info rather than the session,
            // since it runs after this method returns and may outlive the caller's session.
            ThreadPoolInvoker.Queue(() =>
            {
                ShutdownServerAgent(session_factory, agent_info);
            });
        }

        /// <summary>
        /// Reads both maintenance values from the central data, creating that row first if it does
        /// not exist yet.
        /// </summary>
        public static bool GetMaintenanceModeEnabled(ISession session, out DateTime? expectedMaintenanceEndTime)
        {
            var data = GetCloudCentralData(session);
            expectedMaintenanceEndTime = data.ExpectedMaintenanceEndTime;
            return data.IsMaintenanceModeEnabled;
        }

        /// <summary>
        /// Distinct drops the duplicate when both mapped types live in the same assembly, so each
        /// assembly is registered only once.
        /// </summary>
        private static readonly Assembly[] CLOUD_ASSEMBLIES = new[] { typeof(CloudManagementInfoMap).Assembly, typeof(UtilisationLog).Assembly }.Distinct().ToArray();
    }
}
