/*
 * Hosts a pool of cloud node runtimes on one machine, accepts provision requests over WCF, and
 * drives a connection state machine against cloud management. A DaemonManager runs periodic tasks:
 * processState moves status through NotConnected, Connecting, Synchronising and Ready;
 * refreshPendingRequest hands queued requests to the thread pool; doSaveAgentInfo reports the
 * agent. A provision request moves from RequestProvisionCreation into pendingRequestsQueue, then
 * processingRequests, then processedRequests, while the node it creates lives in activeNodes keyed
 * by the node's AgentId. These collections are guarded by the sync lock, which the status setter
 * also takes. Initialize must be called after construction to host the WCF endpoint and start the
 * daemons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Utils;
using R3.Avalanche.Types;
using PerformanceCounter = System.Diagnostics.PerformanceCounter;
using NHibernate.Cfg;
using NHibernate;
using NHibernate.SqlCommand;
using NHibernate.Criterion;
using System.Xml;
using System.ServiceModel;

namespace R3.Avalanche.Cloud
{
	/// <summary>
	/// This object represents a single pool of WCF objects.
	/// It accepts user request for a WCF object. Then, it tries to provision the WCF object
	/// and return back to its caller.
	/// </summary>
	[ServiceBehavior(
		InstanceContextMode = InstanceContextMode.Single,
		ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class ServerAgent : MarshalByRefObjectPersistent, IDisposable, IServerAgent, ICloudNodeReportingTarget
	{
		/// <summary>
		/// Upper bound on entries in processingRequests; refreshPendingRequest stops dequeuing once
		/// it is reached, so at most ten provisions it starts run on the thread pool at the same
		/// time.
		/// </summary>
		public const int MAXIMUM_TASK_PROCESSING = 10;
		/// <summary>
		/// How long a successfully finished provision id stays in processedRequests; while it is
		/// there, RequestProvisionCreation ignores new requests with the same id.
		/// </summary>
		public static readonly TimeSpan PROCESSED_REQUEST_CLEAR_TIMEOUT = TimeSpan.FromMinutes(3);

		/// <summary>
		/// Task name used both when registering the daemon task and in processSynchronize, which
		/// passes it to RefreshExecution.
		/// </summary>
		private const string SAVE_AGENT_INFO_TASK = "doSaveAgentInfo";
		/// <summary>
		/// Bytes per megabyte (1024 * 1024), used to turn memory measurements into MB.
		/// </summary>
		private const double MB_TO_BYTES = 1048576.0;
		private static readonly Random random = new Random();

		#region members and constructor
		public event Action OnNodeListChanged;
		public event Action OnStatusChanged;
		public event Action OnShutdownRequested;

		private DateTime createdAt;
		private ICloudNodeRuntimeFactory cloudNodeRuntimeFactory;
		private CapabilityProvider capabilityProvider;
		private int wcfPort;
		private string instanceTypeId;
		private List<WCFProxyFactory<ICloudManagementNodeService>> cloudManagements;
		private WCFHoster wcfHoster;
		private Dictionary<string, ActiveCloudNodeData> activeNodes;
		private DaemonManager daemonManager;
		private SystemPerformance systemPerformance;
		private string machineDescription;
		private bool isDestroyed;
		private float? syncProgress;
		private DateTime lastConnectedTime;
		private Guid connectedCloudCentralUniqueId;
		/// <summary>
		/// Backing value for status; write it only through the status property so the change event
		/// is raised.
		/// </summary>
		private ServerAgentStatus internal_status;
		/// <summary>
		/// When set by Initialize, refreshCloudManagementList uses this in-process service as the
		/// single cloud management instead of asking the provider.
		/// </summary>
		private ICloudManagementNodeService _localCloudManagement;
		private IServerAgentCloudProvider cloudProvider;
		private bool isTemplate;

		/// <summary>
		/// Assigning a different value clears syncProgress and raises OnStatusChanged on the thread
		/// pool, so handlers do not run inside the lock; assigning the current value does nothing.
		/// </summary>
		ServerAgentStatus status
		{
			set
			{
				lock (sync)
				{
					if (internal_status != value)
					{
						internal_status = value;
						syncProgress = null;
						ThreadPoolInvoker.Queue(fireOnStatusChanged);
					}
				}
			}
			get
			{
				return internal_status;
			}
		}

		private void fireOnStatusChanged()
		{
			if (OnStatusChanged != null)
			{
				OnStatusChanged();
			}
		}

		private object sync = new object();
		private readonly string agentId = Guid.NewGuid().ToString();
		/// <summary>
		/// DateTime.MaxValue means not idle; refreshLastIdleTimestamp replaces it with the time
		/// activeNodes was first seen empty.
		/// </summary>
		private DateTime lastIdleTimestamp = DateTime.MaxValue;

		/// <summary>
		/// One object pool per capability id, filled by initNodeRuntimePool; capability ids without
		/// a pool get an unpooled runtime in getFreeNodeRunTime.
		/// </summary>
		private Dictionary<string, ObjectPools<ICloudNodeRuntime>> nodeRuntimePoolPerCapabilityId =
			new Dictionary<string, ObjectPools<ICloudNodeRuntime>>();

		/// <summary>
		/// Mirrors pendingRequestsQueue by ProvisionId so acceptance checks need not scan the
		/// queue; both are changed together under sync.
		/// </summary>
		private Dictionary<Guid, CloudNodeProvision> pendingRequestsDictLookup = new Dictionary<Guid, CloudNodeProvision>();
		private Queue<CloudNodeProvision> pendingRequestsQueue = new Queue<CloudNodeProvision>();
		/// <summary>
		/// Requests handed to the thread pool and not yet finished.
		/// </summary>
		private Dictionary<Guid, CloudNodeProvision> processingRequests = new Dictionary<Guid, CloudNodeProvision>();
		/// <summary>
		/// Ids of requests that finished without an exception, with their completion time; pruned
		/// by clearOldProcessedRequest.
		/// </summary>
		private Dictionary<Guid, DateTime> processedRequests = new Dictionary<Guid, DateTime>();

		/// <summary>
		/// Builds the agent but neither hosts WCF nor starts the daemons; Initialize does that. A
		/// null cloudSessionFactory makes the agent talk through a cloud management proxy picked by
		/// defaultCloudManagementFactory; otherwise it uses the database through the session
		/// factory.
		/// </summary>
		public ServerAgent(string instanceTypeId, ICloudNodeRuntimeFactory cloudNodeRuntimeFactory,
			ISessionFactory cloudSessionFactory)
		{
			try
			{
				this.capabilityProvider = CloudConstants.GetCapabilityProviderFromConfigFile();
				AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
				this.cloudNodeRuntimeFactory = cloudNodeRuntimeFactory;
				systemPerformance = new SystemPerformance();
				status = ServerAgentStatus.Initialising;
				wcfPort = 0;
				this.instanceTypeId = instanceTypeId;
				cloudManagements = new List<WCFProxyFactory<ICloudManagementNodeService>>();
				activeNodes = new Dictionary<string, ActiveCloudNodeData>();
				createdAt = DateTime.UtcNow;
				lastConnectedTime = DateTime.UtcNow;
				this.cloudProvider = cloudSessionFactory == null
					? (IServerAgentCloudProvider) new CMAgentCloudProvider(() => defaultCloudManagementFactory)
					: new DBServerAgentCloudProvider(cloudSessionFactory);

				machineDescription = Utilities.GetMachineDescription();
				isTemplate = false;

				// On an Amazon EC2 instance whose name contains "template" in any letter case, the
				// agent is a template: no daemon tasks are registered and no node pools are
				// created.
				if (AmazonEC2Utils.IsAmazonInstance)
				{
					string name = AmazonEC2Utils.GetAmazonInstanceName();
					isTemplate = !string.IsNullOrEmpty(name) && name.ToLower().Contains("template");
				}

				daemonManager = new DaemonManager(typeof(ServerAgent).Name);
				if (!isTemplate)
				{
					daemonManager.AddTask("processState", processState, TimeSpan.FromSeconds(1));
					daemonManager.AddTask("processPendingRequest", refreshPendingRequest, TimeSpan.FromMilliseconds(100));
					daemonManager.AddTask(SAVE_AGENT_INFO_TASK, doSaveAgentInfo, CloudConstants.CLOUD_REFRESH_INTERVAL);

					// The cloud management list and utilisation logging are refreshed periodically
					// only in database-direct mode; otherwise the list is filled by
					// findAndConnectToCloudManagement or SetCloudManagement.
					if (cloudProvider.IsDBDirect)
					{
						daemonManager.AddTask("refreshCloudManagementList", refreshCloudManagementList,
							CloudConstants.CLOUD_REFRESH_INTERVAL);
						daemonManager.AddTask("refreshNetworkLogging", refreshNetworkLogging, CloudConstants.CLOUD_REFRESH_INTERVAL);
					}

					initNodeRuntimePool();
				}
			}
			catch (Exception ex)
			{
				Devel.DebugWriteLine("Server agent creation failed");
				AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
				if (daemonManager != null)
					daemonManager.Dispose();
				throw ex;
			}
		}

		/// <summary>
		/// Daemon task that reports the agent only while status is Ready.
		/// </summary>
		private void doSaveAgentInfo()
		{
			if (status == ServerAgentStatus.Ready)
			{
				saveServerAgentInfo();
			}
		}

		/// <summary>
		/// Creates one pool per capability id the factory lists; each pool builds runtimes through
		/// createNewEnvironment with that id and is given the factory's preemptive count, or zero
		/// when a local cloud management is already set.
		/// </summary>
		private void initNodeRuntimePool()
		{
			foreach (var capabilityId in cloudNodeRuntimeFactory.GetAllCapabilityIds())
			{
				// Local copy so each pool's lambda captures its own id rather than the loop
				// variable.
				var cap_id = capabilityId;

				int preemptive = _localCloudManagement == null ? cloudNodeRuntimeFactory.GetPreemptiveNodesForCapabilityId(cap_id) : 0;

				var pool = new ObjectPools<ICloudNodeRuntime>(() => createNewEnvironment(cap_id), preemptive);
				pool.Initialise();
				this.nodeRuntimePoolPerCapabilityId[capabilityId] = pool;
			}
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Devel.CriticalWriteException(e.ExceptionObject as Exception);
		}

		/// <summary>
		/// Takes a snapshot of node info under the lock, reads performance measurements outside it
		/// and saves one UtilisationLog. RAM is in MB: 8589934592 total bytes and 2147483648 free
		/// bytes give totalRAM 8192, freeRAM 2048 and usedRAM 6144.
		/// </summary>
		private void refreshNetworkLogging()
		{
			List<CloudNodeInformation> nodeList;
			lock (sync)
			{
				nodeList = StructureUtils.ConvertAll(activeNodes.Values, node => new CloudNodeInformation(node.CloudNodeInformation));
			}

			var cpuLoad = systemPerformance.GetMeasurement(SystemPerformanceKeys.CPULoadInPercent);
			var freeRAM = systemPerformance.GetMeasurement(SystemPerformanceKeys.FreeMemoryInBytes) / MB_TO_BYTES;
			var totalRAM = systemPerformance.GetMeasurement(SystemPerformanceKeys.MaxMemoryInBytes) / MB_TO_BYTES;
			var usedRAM = totalRAM - freeRAM;
			var dataReceived = systemPerformance.GetMeasurement(SystemPerformanceKeys.NetworkInUsed);
			var dataSent = systemPerformance.GetMeasurement(SystemPerformanceKeys.NetworkOutUsed);


			var log = new UtilisationLog(agentId, nodeList, DateTime.UtcNow, cpuLoad, 100.0, usedRAM, totalRAM, dataReceived, dataSent);
			cloudProvider.SaveUtilisationLog(log);
		}

		/// <summary>
		/// Every runtime is pre-initialised with this agent as its reporting target; a null
		/// capabilityId, used for ids without a pool, skips InitialisedDomainObject.
		/// </summary>
		private ICloudNodeRuntime createNewEnvironment(string capabilityId)
		{
			ICloudNodeRuntime node_runtime = cloudNodeRuntimeFactory.CreateCloudNode();
			node_runtime.PreInitialise(this, capabilityProvider);
			if (capabilityId != null)
				node_runtime.InitialisedDomainObject(capabilityId);
			return node_runtime;
		}

		/// <summary>
		/// A local cloud management, when set, becomes the only entry and the provider is not
		/// queried. Either way the field is replaced by a new list rather than changed in place,
		/// without taking sync.
		/// </summary>
		private void refreshCloudManagementList()
		{
			if (_localCloudManagement != null)
			{
				cloudManagements = new List<WCFProxyFactory<ICloudManagementNodeService>>
				{
					new WCFProxyFactory<ICloudManagementNodeService>(_localCloudManagement)
				};
				return;
			}

			using (new SpeedProfiler("Refresh CM"))
			{
				cloudManagements = cloudProvider.GetCloudManagements();
			}
		}

		/// <summary>
		/// Daemon task every 100 ms. Moves requests from the pending queue into processingRequests
		/// and queues each on the thread pool, stopping when the queue is empty or
		/// MAXIMUM_TASK_PROCESSING requests are in flight. A dequeued request whose id is already
		/// processing is dropped and not started again.
		/// </summary>
		private void refreshPendingRequest()
		{
			// Prune first so ids whose timeout has passed no longer count as accepted.
			clearOldProcessedRequest();
			while (true)
			{
				lock (sync)
				{
					if (pendingRequestsQueue.Count == 0) return;
					if (processingRequests.Count >= MAXIMUM_TASK_PROCESSING) return;
					CloudNodeProvision request = pendingRequestsQueue.Dequeue();
					pendingRequestsDictLookup.Remove(request.ProvisionId);
					if (processingRequests.ContainsKey(request.ProvisionId)) continue;

					processingRequests[request.ProvisionId] = request;
					ThreadPoolInvoker.Queue(() => safeExecuteProcessProvision(request));
				}
			}
		}

		private void clearOldProcessedRequest()
		{
			lock (sync)
			{
				// With the three-minute timeout, an id finished 3 min 1 s ago is removed and one
				// finished 2 min 59 s ago is kept.
				var processed_req = processedRequests.Filter(req => DateTime.UtcNow - req.Value > PROCESSED_REQUEST_CLEAR_TIMEOUT);
				processed_req.Foreach(old_req => processedRequests.Remove(old_req.Key));
			}
		}

		/// <summary>
		/// Runs on the thread pool. On success the id moves from processingRequests to
		/// processedRequests; on failure it is only removed from processingRequests, so a later
		/// RequestProvisionCreation with the same id is accepted again. Exceptions stop here and
		/// are not rethrown.
		/// </summary>
		private void safeExecuteProcessProvision(CloudNodeProvision request)
		{
			var provisionId = request.ProvisionId;
			try
			{
				processRequest(request);
				lock (sync)
				{
					processingRequests.Remove(provisionId);
					processedRequests[provisionId] = DateTime.UtcNow;
				}
			}
			catch (Exception)
			{
				lock (sync)
				{
					if (processingRequests.ContainsKey(provisionId))
					{
						processingRequests.Remove(provisionId);
					}
				}
			}
		}

		/// <summary>
		/// An empty ProvisionId breaks into the debugger and is skipped. Any failure is reported to
		/// the cloud provider with the exception text and then rethrown so
		/// safeExecuteProcessProvision does not mark the id as processed.
		/// </summary>
		private void processRequest(CloudNodeProvision request)
		{
			if (request.ProvisionId == Guid.Empty)
			{
				Devel.DebuggerBreak();
				return;
			}

			Exception exception = null;
			try
			{
				using (new SpeedProfiler("SAProvisionProcess"))
				{
					doOneProcessProvisionRequest(new CloudNodeProvision(request));
				}
			}
			catch (Exception ex)
			{
				Devel.CriticalWriteException(ex);
				exception = ex;
			}

			if (exception != null)
			{
				cloudProvider.HandleCloudNodeCreationFailed(request.ProvisionId, exception.ToString());
				//if there is an exception, then throw
				throw exception;
			}
		}

		/// <summary>
		/// With no cloud management known, the agent becomes Disconnected at once. Otherwise a
		/// failed save is only logged, and Disconnected is set once the last successful connection
		/// is older than CLOUD_TIMEOUT_THRESHOLD.
		/// </summary>
		private void saveServerAgentInfo()
		{
			if (defaultCloudManagementFactory == null)
			{
				status = ServerAgentStatus.Disconnected;
				return;
			}

			try
			{
				cloudProvider.SaveServerAgentInfo(GetInfo());
				lastConnectedTime = DateTime.UtcNow;
			}
			catch (Exception ex)
			{
				Devel.CriticalWriteException(ex);
			}

			if (DateTime.UtcNow - lastConnectedTime > CloudConstants.CLOUD_TIMEOUT_THRESHOLD)
			{
				status = ServerAgentStatus.Disconnected;
			}
		}

		private void fireOnShutdownRequested()
		{
			if (OnShutdownRequested != null)
				OnShutdownRequested();
		}

		#endregion

		#region dependency injection

		/// <summary>
		/// Must run after construction. Hosts the IServerAgent WCF service, passing wcfPort (0 at
		/// this point) and keeping the port the hoster reports for GetInfo, then starts the daemons
		/// and sets NotConnected. Cloud management discovery is queued on the thread pool so this
		/// call does not wait for it.
		/// </summary>
		public void Initialize(ICloudManagementNodeService localCloudManagement)
		{
			this._localCloudManagement = localCloudManagement;

			var services = new Dictionary<string, Type> {{CloudConstants.CLOUD_NODE_GATEWAY_INTERFACE, typeof(IServerAgent)}};
			wcfHoster = new WCFHoster(wcfPort, this, services);
			wcfPort = wcfHoster.Port;
			IsRunning = true;
			daemonManager.Start();
			status = ServerAgentStatus.NotConnected;

			ThreadPoolInvoker.Queue(findAndConnectToCloudManagement);
		}

		#endregion

		#region logic

		/// <summary>
		/// Picks a cloud management at random from the current list: with 3 entries random.Next(0,
		/// 3) yields index 0, 1 or 2. Returns null when the list is empty.
		/// </summary>
		WCFProxyFactory<ICloudManagementNodeService> defaultCloudManagementFactory
		{
			get
			{
				if (cloudManagements.Count > 0)
				{
					var randomIndex = random.Next(0, cloudManagements.Count);
					return cloudManagements[randomIndex];
				}

				return null;
			}
		}

		/// <summary>
		/// Built fresh on each call from current performance measurements and IP address; used by
		/// the periodic save and the shutdown report.
		/// </summary>
		public ServerAgentInfo GetInfo()
		{
			Dictionary<string, string> custom_info = generateCustomInformation();
			string ipAddress = NetworkUtils.GetMyIPAddress();

			return new ServerAgentInfo(agentId, instanceTypeId, ipAddress, wcfPort, machineDescription,
				connectedCloudCentralUniqueId, custom_info, lastIdleTimestamp, isDestroyed, createdAt,
				VersionUtils.GetCurrentVersion().ToString());
		}

		/// <summary>
		/// One entry per SystemPerformanceKeys value, keyed by the enum name, with the measurement
		/// as a string; empty when systemPerformance is null.
		/// </summary>
		private Dictionary<string, string> generateCustomInformation()
		{
			var dict = new Dictionary<string, string>();
			if (systemPerformance == null)
				return dict;

			foreach (SystemPerformanceKeys key in StructureUtils.GetAllEnumValues<SystemPerformanceKeys>())
			{
				dict[key.ToString()] = systemPerformance.GetMeasurement(key).ToString();
			}

			return dict;
		}

		/// <summary>
		/// Steps run in order: shutdown is reported with isDestroyed already true, daemons are
		/// stopped so no task runs against disposed pools, pools and active nodes are disposed,
		/// event handlers are dropped, and the WCF host is closed last.
		/// </summary>
		public void Dispose()
		{
			isDestroyed = true;
			AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
			reportServerAgentDestroyed();

			if (daemonManager != null)
			{
				daemonManager.Stop();
				daemonManager.Dispose();
				daemonManager = null;
			}

			lock (sync)
			{
				foreach (var pool in nodeRuntimePoolPerCapabilityId)
				{
					//NB: do it in thread pool, else may hang due to the hanging node timeout!
					ThreadPoolInvoker.Queue(pool.Value.Dispose);
				}

				nodeRuntimePoolPerCapabilityId.Clear();
				// Takes sync again inside this lock; a C# lock is reentrant on the same thread, so
				// this does not block.
				disposeAllActiveNodesIfNeeded();
				OnStatusChanged = null;
				OnNodeListChanged = null;
				OnShutdownRequested = null;
				IsRunning = false;
			}

			if (wcfHoster != null)
			{
				wcfHoster.Dispose();
				wcfHoster = null;
			}
		}

		/// <summary>
		/// Best effort: any failure while reporting is ignored so Dispose continues.
		/// </summary>
		private void reportServerAgentDestroyed()
		{
			try
			{
				ServerAgentInfo info = GetInfo();
				cloudProvider.HandleServerAgentShutdown(info);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Takes and clears activeNodes under the lock, then disposes each node outside it;
		/// disposeNode logs each node's failure separately.
		/// </summary>
		private void disposeAllActiveNodesIfNeeded()
		{
			List<ActiveCloudNodeData> nodeList = null;
			lock (sync)
			{
				if (activeNodes.Count > 0)
				{
					nodeList = new List<ActiveCloudNodeData>(activeNodes.Values);
					activeNodes.Clear();
				}
			}

			nodeList.Foreach(disposeNode);
		}

		private void fireOnNodeListChanged()
		{
			if (OnNodeListChanged != null)
				OnNodeListChanged();
		}

		/// <summary>
		/// Keeps lastIdleTimestamp at MaxValue while any node is active. When none are, the first
		/// call records the current time and later calls leave it unchanged until a node appears,
		/// so calls one second and five minutes after the last node leaves both keep the first
		/// call's time.
		/// </summary>
		private void refreshLastIdleTimestamp()
		{
			lock (sync)
			{
				if (activeNodes.Count > 0)
				{
					lastIdleTimestamp = DateTime.MaxValue;
					return;
				}

				if (lastIdleTimestamp == DateTime.MaxValue)
				{
					lastIdleTimestamp = DateTime.UtcNow;
				}
			}
		}

		/// <summary>
		/// Is this \ref ServerAgent running?
		/// </summary>
		public bool IsRunning { get; private set; }

		/// <summary>
		/// Get the dictionary of active nodes and their information.
		/// </summary>
		public Dictionary<string, ActiveCloudNodeData> ActiveNodes
		{
			// Returns the internal dictionary itself, which other methods change under sync.
			get { return activeNodes; }
		}

		/// <summary>
		/// Get the instance type id of this server agent.
		/// </summary>
		/// <value>The instance type id.</value>
		public string InstanceTypeId
		{
			get { return instanceTypeId; }
		}


		/// <summary>
		///  Get the progress during synchronisation
		/// NB: it returns null if not sychronising
		/// </summary>
		public float? GetSyncProgress()
		{
			// During Synchronising this is the 0 written by processSynchronize before it fetches
			// service data.
			if (status == ServerAgentStatus.Synchronising)
			{
				return syncProgress;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Get the status of the server agent
		/// </summary>
		/// <returns>The status.</returns>
		public ServerAgentStatus GetStatus()
		{
			return status;
		}

		/// <summary>
		/// Interface definition of \ref IServerAgent to request
		/// the provision node creation
		/// </summary>
		/// <param name="unallocatedProvision">Unallocated provision.</param>
		public void RequestProvisionCreation(CloudNodeProvision[] unallocatedProvision)
		{
			using (new SpeedProfiler("ServerAgent.RequestProvisionCreation()"))
			{
				if (status != ServerAgentStatus.Ready)
					return;
				var provision_list = new List<CloudNodeProvision>(unallocatedProvision ?? new CloudNodeProvision[0]);
				IEnumerable<Guid> accepted_req_ids;
				Dictionary<Guid, ActiveCloudNodeData> node_guids;
				using (new SpeedProfiler("ServerAgent.RequestProvisionCreation() - part 1"))
				{
					// Snapshot taken once before the loop and checked against inside it.
					accepted_req_ids = getAcceptedRequestIds();
				}

				using (new SpeedProfiler("ServerAgent.RequestProvisionCreation() - part 2"))
				{
					node_guids = getActiveNodesPerProvisionId();
				}

				using (new SpeedProfiler("ServerAgent.RequestProvisionCreation() - part 3"))
				{
					foreach (CloudNodeProvision req in provision_list)
					{
						Guid req_guid = req.ProvisionId;
						if (!node_guids.ContainsKey(req_guid))
						{
							lock (sync)
							{
								if (!accepted_req_ids.Contains(req.ProvisionId))
								{
									pendingRequestsQueue.Enqueue(req);
									pendingRequestsDictLookup[req.ProvisionId] = req;
								}
							}
						}
					}
				}

				// Raised after every accepted call, whether or not any request was queued.
				ThreadPoolInvoker.Queue(fireOnNodeListChanged);
			} // end profiler
		}

		/// <summary>
		/// Daemon task every second. Disconnected disposes all nodes and falls to NotConnected;
		/// NotConnected moves to Connecting in database-direct mode or once a cloud management is
		/// known; Connecting moves to Synchronising after a successful Ping; Synchronising fetches
		/// service data to reach Ready. Each check reads the updated status, so several steps can
		/// happen in one run. Any exception sets Disconnected.
		/// </summary>
		private void processState()
		{
			try
			{
				//don't forget to refresh the idle timestamp
				refreshLastIdleTimestamp();

				shutdownIfNeeded();

				//If disconnected, need to reset the nodes
				if (status == ServerAgentStatus.Disconnected)
				{
					disposeAllActiveNodesIfNeeded();
					status = ServerAgentStatus.NotConnected;
				}

				// Outside database-direct mode an empty cloud management list forces NotConnected
				// whatever the current status.
				if (!cloudProvider.IsDBDirect && cloudManagements.Count == 0)
				{
					status = ServerAgentStatus.NotConnected;
				}

				//check if need to initialise
				if (status == ServerAgentStatus.NotConnected)
				{
					if (cloudProvider.IsDBDirect)
					{
						status = ServerAgentStatus.Connecting;
					}
					else if (cloudManagements.Count > 0)
					{
						status = ServerAgentStatus.Connecting;
					}
				}

				//once initialised, connect to cloud management
				if (status == ServerAgentStatus.Connecting)
				{
					// An empty list is refreshed synchronously here, inside the daemon tick.
					if (cloudManagements.Count == 0)
					{
						findAndConnectToCloudManagement();
					}

					if (canConnectToCloudManagement())
					{
						status = ServerAgentStatus.Synchronising;
					}
				}

				//once connected, sychronise service data
				if (status == ServerAgentStatus.Synchronising)
				{
					// Counts as connected so shutdownIfNeeded and saveServerAgentInfo do not time
					// out while synchronising.
					lastConnectedTime = DateTime.UtcNow;
					processSynchronize();
				}

				//refresh last connected timestamp
				if (status == ServerAgentStatus.Ready)
				{
					lastConnectedTime = DateTime.UtcNow;
					refreshLastIdleTimestamp();
				}
			}
			catch (Exception ex)
			{
				Devel.CriticalWriteException(ex);
				status = ServerAgentStatus.Disconnected;
			}
		}

		private void findAndConnectToCloudManagement()
		{
			refreshCloudManagementList();
		}

		/// <summary>
		/// Only in database-direct mode: once no connection has been recorded for
		/// SERVER_AGENT_SHUTDOWN_BECAUSE_DISCONNECTED, OnShutdownRequested is raised on every tick
		/// until lastConnectedTime is updated.
		/// </summary>
		private void shutdownIfNeeded()
		{
			if (cloudProvider.IsDBDirect && (DateTime.UtcNow - lastConnectedTime > CloudConstants.SERVER_AGENT_SHUTDOWN_BECAUSE_DISCONNECTED))
			{
				fireOnShutdownRequested();
			}
		}

		/// <summary>
		/// Pings over a new proxy from a randomly chosen cloud management. Any exception is logged
		/// as a warning and counts as not connected, as does having no cloud management.
		/// </summary>
		private bool canConnectToCloudManagement()
		{
			try
			{
				Devel.LogInfo("Checking connection to cloud management...");
				var cmFactory = defaultCloudManagementFactory;

				if (cmFactory != null)
				{
					using (var proxy = cmFactory.NewProxy())
					{
						proxy.Object.Ping();
					}

					Devel.LogInfo("Connection to cloud management was successful...");
					return true;
				}
			}
			catch (Exception ex)
			{
				Devel.LogWarning(ex, "Connection to cloud management failed");
			}

			return false;
		}

		/// <summary>
		/// On success records the cloud central id and becomes Ready; on failure returns to
		/// Connecting so the next tick pings again. Setting Ready clears syncProgress through the
		/// status setter, which is why 1 is written after it.
		/// </summary>
		private void processSynchronize()
		{
			try
			{
				syncProgress = 0;
				var serviceData = cloudProvider.GetServiceData();
				connectedCloudCentralUniqueId = serviceData.UniqueId;

				status = ServerAgentStatus.Ready;
				syncProgress = 1;
				//next time might update the agent immediately
				this.daemonManager.RefreshExecution(SAVE_AGENT_INFO_TASK);
			}
			catch (Exception ex)
			{
				Devel.CriticalWriteException(ex);
				status = ServerAgentStatus.Connecting;
			}
		}

		/// <summary>
		/// Request a shutdown of the server agent
		/// </summary>
		public void RequestShutdown()
		{
			fireOnShutdownRequested();
		}

		/// <summary>
		/// Requests the node to shutdown itself based on node Id.
		/// This may include the call to WCF's shutdown, which might be slow
		/// in case of timeout.
		/// </summary>
		/// <param name="nodeId">Node identifier.</param>
		public void NotifyNodeShutdown(string nodeId)
		{
			lock (sync)
			{
				if (activeNodes.ContainsKey(nodeId))
				{
					var cloudNode = activeNodes[nodeId].CloudNodeRuntime;
					ThreadPoolInvoker.Queue(() =>
					{
						cloudNode.NotifyShutdown();
					});
				}
			}
		}

		/// <summary>
		/// A simple method to ensure the communication route is still working.
		/// </summary>
		public void Ping()
		{
			//nothing
		}

		/// <summary>
		/// Verifies the node information.
		/// </summary>
		/// <param name="nodeIds">Node identifiers.</param>
		public string[] VerifyNodeInfo(string[] nodeIds)
		{
			nodeIds = nodeIds ?? new string[0];
			lock (sync)
			{
				return nodeIds.Filter(isValidNodeId).ToArray();
			}
		}

		/// <summary>
		/// Any exception from AssertValidNodeInfo makes the id invalid instead of propagating.
		/// </summary>
		private bool isValidNodeId(string node_id)
		{
			try
			{
				if (activeNodes.ContainsKey(node_id))
				{
					activeNodes[node_id].CloudNodeRuntime.AssertValidNodeInfo();
					return true;
				}
			}
			catch (Exception)
			{
				Devel.DebugWriteLine("isValidNodeId failed for {0} - node does not exist", node_id);
			}

			return false;
		}

		#endregion

		#region handling cloud node provision

		/// <summary>
		/// Copies the three key sets under the lock and joins them outside it; an id in more than
		/// one set appears more than once, which only matters to Contains checks.
		/// </summary>
		private List<Guid> getAcceptedRequestIds()
		{
			List<Guid> pending_keys;
			List<Guid> processing_request_keys;
			List<Guid> processed_keys;
			lock (sync)
			{
				pending_keys = new List<Guid>(pendingRequestsDictLookup.Keys);
				processing_request_keys = new List<Guid>(processingRequests.Keys);
				processed_keys = new List<Guid>(processedRequests.Keys);
			}

			var accepted_keys = new List<Guid>();
			accepted_keys.AddRange(pending_keys);
			accepted_keys.AddRange(processing_request_keys);
			accepted_keys.AddRange(processed_keys);
			return accepted_keys;
		}

		/// <summary>
		/// Skips ids that already have an active node. Otherwise takes a runtime for the
		/// capability, initialises it with the request, registers it and reports Initialising,
		/// starts it and reports Ready. On failure the runtime is removed from activeNodes by its
		/// AgentId, disposed, and the exception rethrown.
		/// </summary>
		private void doOneProcessProvisionRequest(CloudNodeProvision request)
		{
			//if the provision is already being process, just return!
			if (getActiveNodesPerProvisionId().ContainsKey(request.ProvisionId))
			{
				return;
			}

			ICloudNodeRuntime cloud_node_runtime = null;
			try
			{
				cloud_node_runtime = getFreeNodeRunTime(request.CapabilityId);
				cloud_node_runtime.Initialise(request);

				handleCloudNodeInit(cloud_node_runtime);
				cloud_node_runtime.Start();
				handleCloudNodeIsReady(cloud_node_runtime);
			}
			catch (Exception ex)
			{
				Devel.CriticalWriteException(ex);
				if (cloud_node_runtime != null)
				{
					var agent_id = cloud_node_runtime.AgentId;
					lock (sync)
					{
						activeNodes.Remove(agent_id);
					}
					cloud_node_runtime.Dispose();
				}

				throw ex;
			}
		}

		private void handleCloudNodeIsReady(ICloudNodeRuntime cloudNodeRuntime)
		{
			cloudProvider.HandleCloudNodeIsReady(cloudNodeRuntime.NodeInfo);
			ThreadPoolInvoker.Queue(fireOnNodeListChanged);
		}

		/// <summary>
		/// The node is visible in activeNodes before the provider is told it is initialising; that
		/// report goes through Utilities.EnsureActionSuccessful.
		/// </summary>
		private void handleCloudNodeInit(ICloudNodeRuntime cloud_node_runtime)
		{
			CloudNodeInformation cloud_info;
			ActiveCloudNodeData cloud_node_data;
			using (new SpeedProfiler("ServerAgent.handleCloudNodeInit() - part 1"))
			{
				cloud_node_data = new ActiveCloudNodeData(cloud_node_runtime);
				cloud_info = cloud_node_data.CloudNodeInformation;
			}

			using (new SpeedProfiler("ServerAgent.handleCloudNodeInit() - part 2"))
			{
				lock (sync)
				{
					activeNodes[cloud_info.AgentId] = cloud_node_data;
				}
			}

			Utilities.EnsureActionSuccessful(() => handleNodeProvisionInitialising(cloud_info));
		}

		/// <summary>
		/// Capability ids without a pool get a new runtime with no domain object, not taken from
		/// any pool.
		/// </summary>
		private ICloudNodeRuntime getFreeNodeRunTime(string capabilityId)
		{
			if (nodeRuntimePoolPerCapabilityId.ContainsKey(capabilityId))
			{
				return nodeRuntimePoolPerCapabilityId[capabilityId].GetFreeObject();
			}
			else
			{
				return createNewEnvironment(null);
			}
		}

		private void handleNodeProvisionInitialising(CloudNodeInformation cloud_info)
		{
			cloudProvider.HandleCloudNodeInitialising(cloud_info);
			ThreadPoolInvoker.Queue(fireOnNodeListChanged);
		}

		/// <summary>
		/// Re-keys the active nodes by RelatedProvisionId, built under the lock.
		/// </summary>
		private Dictionary<Guid, ActiveCloudNodeData> getActiveNodesPerProvisionId()
		{
			lock (sync)
			{
				return activeNodes.Values.ConvertToDictionary(node => node.RelatedProvisionId, node => node);
			}
		}

		#endregion

		#region callback methods from ICloudNodeReportingTarget

		/// <summary>
		/// Called back by a node runtime. Removes and disposes the node under sync, raises
		/// OnNodeListChanged even if the id was unknown, and logs errors instead of throwing them
		/// back to the runtime.
		/// </summary>
		public void HandleCloudNodeDisposed(string cloudNodeId)
		{
			try
			{
				lock (sync)
				{
					if (activeNodes.ContainsKey(cloudNodeId))
					{
						ActiveCloudNodeData node = activeNodes[cloudNodeId];
						activeNodes.Remove(cloudNodeId);
						disposeNode(node);
					}
				}

				ThreadPoolInvoker.Queue(fireOnNodeListChanged);
			}
			catch (Exception ex)
			{
				Devel.CriticalWriteException(ex);
			}
		}

		/// <summary>
		/// Logs rather than rethrows, so one failing node does not stop disposal of the rest in a
		/// batch.
		/// </summary>
		private static void disposeNode(ActiveCloudNodeData node)
		{
			try
			{
				node.CloudNodeRuntime.Dispose();
			}
			catch (Exception ex)
			{
				Devel.CriticalWriteException(ex);
			}
		}

		/// <summary>
		/// The information itself is not stored here; listeners are only told to re-read the node
		/// list.
		/// </summary>
		public void HandleNewCloudNodeInformation(CloudNodeInformation information)
		{
			using (new SpeedProfiler("HandleNewCloudNodeInformation"))
			{
				ThreadPoolInvoker.Queue(fireOnNodeListChanged);
			}
		}

		public void HandleCloudNodeShutdown(string nodeId)
		{
			cloudProvider.HandleCloudNodeShutdown(nodeId);
		}

		/// <summary>
		/// Reads the node under the lock but saves outside it; unknown ids are ignored.
		/// </summary>
		public void SaveNodeInfo(string nodeId)
		{
			ActiveCloudNodeData node = null;
			lock (sync)
			{
				if (!activeNodes.TryGetValue(nodeId, out node))
					return;
			}

			var information = node.CloudNodeInformation;
			cloudProvider.SaveNodeInfo(information);
		}

		public void LogCloudEvent(string description)
		{
			cloudProvider.LogCloudEvent(agentId, description);
		}

		#endregion

		/// <summary>
		/// Appends to the current list under sync rather than replacing it; a null argument adds
		/// nothing. The parameter shares the field's name, so the field is reached through this.
		/// </summary>
		public void SetCloudManagement(List<WCFProxyFactory<ICloudManagementNodeService>> cloudManagements)
		{
			cloudManagements = cloudManagements ?? new List<WCFProxyFactory<ICloudManagementNodeService>>();
			lock (sync)
			{
				this.cloudManagements.AddRange(cloudManagements);
			}
		}
	}
}
