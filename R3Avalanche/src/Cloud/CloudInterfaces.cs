using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Forms;
using NHibernate;
using R3.Avalanche.Types;


namespace R3.Avalanche.Cloud
{
	/// <summary>
	/// Node-side view given to ICloudNodeEngine.Initialise. Per the member comments, NotifyShutdown
	/// comes immediately before shutdown, so external references should be released there rather
	/// than left for Dispose.
	/// </summary>
	public interface ICloudNode : IDisposable
	{
		/// <summary>
		/// The unique ID for this node
		/// </summary>
		string NodeId { get; }

		/// <summary>
		/// The unique ID of the cloud service that owns this node
		/// </summary>
		string CloudServiceId { get; }

		/// <summary>
		/// Log an event about the cloud/this cloud service
		/// </summary>
		void LogCloudEvent(string description);

		/// <summary>
		/// Called immediately before shutdown to allow the node to clean up any external references.
		/// </summary>
		void NotifyShutdown();
	}

	#region Cloud Node Runtime Types
	/// <summary>
	/// Creates node runtimes. The counts from GetPreemptiveNodesForCapabilityId are asked per
	/// capability id, using the ids from GetAllCapabilityIds.
	/// </summary>
	public interface ICloudNodeRuntimeFactory
	{
		ICloudNodeRuntime CreateCloudNode();
		List<string> GetAllCapabilityIds();
		int GetPreemptiveNodesForCapabilityId(string capabilityId);
	}
	/// <summary>
	/// The member comments give the order: PreInitialise (only when cloud runs as a local machine
	/// formation), then Initialise with the provision, then Start.
	/// </summary>
	public interface ICloudNodeRuntime : IDisposable, R3.Avalanche.Types.IAppDomainObjectHosted
	{
		/// <summary>
		/// We need to be able to pri-initialise the Container so that we can all a Initialised method (IInstancemanagerContainer)
		/// This only concerns using cloud as a local machine formation.
		/// </summary>
		void PreInitialise(ServerAgent parent, R3.Avalanche.Types.CapabilityProvider capabilityProvider);

		/// <summary>
		/// The cloud instance server has given this container a work request
		/// </summary>
		void Initialise(CloudNodeProvision provision);

		/// <summary>
		/// Start processing
		/// </summary>
		void Start();

		/// <summary>
		/// The agent ID of the parent server agent
		/// </summary>
		string AgentId { get; }

		/// <summary>
		/// The node information
		/// </summary>
		CloudNodeInformation NodeInfo { get; }


		/// <summary>
		/// A Windows Forms control, so callers can use its Invoke or BeginInvoke to run work on the
		/// thread that created it.
		/// </summary>
		Control SyncInvoker { get; }


		/// <summary>
		/// Called immediately before shutdown to allow the container to clean up any external references.
		/// </summary>
		void NotifyShutdown();

		/// <summary>
		/// Called when the capabilityId is determined.
		/// </summary>
		void InitialisedDomainObject(string capabilityId);

		/// <summary>
		/// Called when the capability is initialised and you want to ensure it is valid
		/// </summary>
		void AssertValidNodeInfo();

		/// <summary>
		/// The runtime is IDisposable and may still be referenced after disposal, so holders test
		/// this before calling in.
		/// </summary>
		bool IsDisposed { get; }
	}
	/// <summary>
	/// Initialise hands over the hosting ICloudNode. Start receives a callback for reporting
	/// start-up message text while it works.
	/// </summary>
	public interface ICloudNodeEngine
	{
		/// <summary>
		/// Receives a reference to the node implementation so that it can
		/// pass methods to be carried out on the node to the framework.
		/// 
		/// It also passes any parameters that the node may be initialised with.
		/// </summary>
		void Initialise(ICloudNode container, Dictionary<string, string> setupParameter, DomainPreinitialiseObject domainInitObject);

		string CapabilityId { get; }
		Dictionary<string, string> CustomInformation { get; }
		DateTime LastUsageTime { get; }

		/// <summary>
		/// The system is asking the node type to start work
		/// </summary>
		void Start(Action<string> setInitMessage);

		/// <summary>
		/// The system is asking the node type to complete its work
		/// </summary>
		void Stop();

		string GetNodeStatus();
		string GetLogRelativePath();
	}
	#endregion

	#region Cloud Node Runtime Types
	/// <summary>
	/// IServerAgent extends this, so a server agent is one such reporting target.
	/// </summary>
	public interface ICloudNodeReportingTarget
	{
		void HandleNewCloudNodeInformation(CloudNodeInformation information);
		void HandleCloudNodeShutdown(string nodeId);
		void SaveNodeInfo(string nodeId);
	}
	/// <summary>
	/// GetRecommendedInstanceTypeId takes the existing agents and instance managers, so the choice
	/// can depend on what already runs.
	/// </summary>
	public interface ICloudPlatformProvider
	{
		string ProviderId { get; }
		IEnumerable<ICloudInstanceManager> CreateCloudInstanceManagers(bool isPreferredProvider);
		string GetRecommendedInstanceTypeId(IList<ServerAgentInfo> existingServerAgents, List<IInstanceManagerContainer> existingInstanceManagers);
	}
	/// <summary>
	/// An NHibernate session factory is meant to be shared, but the sessions it opens are not
	/// thread-safe and belong to one unit of work.
	/// </summary>
	public interface ICloudStorage
	{
		ISessionFactory SessionFactory { get; }
	}
	public interface IDestructibleObject
	{
		DateTime LastUpdateTimestamp { get; }
		bool IsDestroyed { get; }
	}
	/// <summary>
	/// Inherits every IServerAgentCloudProvider operation, so one endpoint serves both contracts.
	/// </summary>
	[ServiceContract]
	public interface ICloudManagementNodeService : IServerAgentCloudProvider
	{
		[OperationContract]
		void Ping();
		[OperationContract]
		Dictionary<string, bool> IsServiceActive(Set<string> serviceIds);
		[OperationContract]
		void RefreshServiceStatus(string cloudServiceId);
		[OperationContract]
		string CreateService(string capabilityId, string description, Dictionary<string, string> serviceSettings, string[] usedByServiceIds);
		[OperationContract]
		void ShutdownService(string serviceId);

		[OperationContract]
		string GetPreferredCloudProviderId();
	}
	#endregion

	#region IServerAgent Types
	/// <summary>
	/// Members take implicit values 0 to 5 in order, so inserting one shifts the numbers of all
	/// that follow.
	/// </summary>
	[Serializable]
	public enum ServerAgentStatus
	{
		NotConnected,
		Initialising,
		Connecting,
		Synchronising,
		Ready,
		Disconnected
	}
	[ServiceContract]
	public interface IServerAgent : ICloudNodeReportingTarget
	{
		[OperationContract]
		ServerAgentStatus GetStatus();
		[OperationContract]
		void RequestProvisionCreation(CloudNodeProvision[] unallocatedProvision);
		[OperationContract]
		void RequestShutdown();
		[OperationContract]
		void NotifyNodeShutdown(string nodeId);
		[OperationContract]
		void Ping();
		[OperationContract]
		string[] VerifyNodeInfo(string[] nodeIds);
	}
	public interface IInstanceManagerContainer : IDisposable
	{
		string InstanceTypeId { get; }
		ICloudInstanceManager Manager { get; }
		ICloudPlatformProvider Provider { get; }
		void Initialise(ICloudManagement cloudManagement, ICloudStorage cloudStorage, ICapabilityProvider capabilityProvider, bool forceStateless);
	}
	[ServiceContract]
	public interface IServerAgentCloudProvider
	{
		/// <summary>
		/// WCF operations are methods, so the attribute goes on the getter and the getter becomes
		/// the operation.
		/// </summary>
		bool IsDBDirect { [OperationContract] get; }
		[OperationContract]
		void LogCloudEvent(string agentId, string description);
		[OperationContract]
		void HandleCloudNodeInitialising(CloudNodeInformation cloud_info);
		[OperationContract]
		void HandleCloudNodeIsReady(CloudNodeInformation cloudInfo);
		[OperationContract]
		void HandleCloudNodeCreationFailed(Guid provisionId, string creationFailureMessage);
		[OperationContract]
		void HandleCloudNodeShutdown(string nodeId);
		[OperationContract]
		void HandleServerAgentShutdown(ServerAgentInfo currentInfo);
		[OperationContract]
		void SaveServerAgentInfo(ServerAgentInfo agentInfo);
		[OperationContract]
		void SaveUtilisationLog(UtilisationLog log);

		[OperationContract]
		List<WCFProxyFactory<ICloudManagementNodeService>> GetCloudManagements();

		[OperationContract]
		CloudCentralData GetServiceData();
		[OperationContract]
		void SaveNodeInfo(CloudNodeInformation nodeInfo);
	}
	public interface IServerAgentServiceManager
	{
		void ConnectToServer(List<System.Net.IPEndPoint> serverAddresses);
		IEnumerable<ActiveCloudNodeData> GetActiveNodes();
		void AddListener(IServerAgentServiceListener listener);
		void RemoveListener(IServerAgentServiceListener listener);
		void Ping();
		ServerAgentStatus GetStatus();
		/// <summary>
		/// Nullable, so callers must handle the case where no progress value is available.
		/// </summary>
		float? GetSyncProgress();
	}
	public interface IServerAgentServiceListener
	{
		void HandleShutdownRequested();
		void HandleStatusChanged();
		void HandleNodeListChanged();
	}
	public interface IParameterSpec
	{
		string Description { get; }
	}
	#endregion


	#region Queue Logging Types
	public delegate void QueueLoggingHandler(string message, Dictionary<string, string> parameters);
	#endregion


	#region Capabilities
	/// <summary>
	/// Units are in the member names: bytes for memory, percent for CPU load.
	/// </summary>
	public enum SystemPerformanceKeys
	{
		FreeMemoryInBytes,
		MaxMemoryInBytes,
		CPULoadInPercent,
		NetworkInUsed,
		NetworkOutUsed,
		CPUCycle,
	}
	#endregion


}
