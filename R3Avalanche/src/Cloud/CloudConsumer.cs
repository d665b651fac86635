/*
 * Polls a cloud management WCF service for the status and node provisions of one service and
 * passes them on to a custom consumer engine. A daemon task runs doRefresh, first every second and
 * then at whatever interval the server returns. Start and Stop switch the daemon and the engine
 * together under the sync lock. A status change raises OnServiceStatusChanged. When the network is
 * down, it checks the last known nodes and raises OnServiceFaulted if none of them verify as
 * running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using log4net;

namespace R3.Avalanche.Cloud
{
	public class CloudConsumer
		:
		R3.Avalanche.Cloud.ICloudConsumer,
		IDisposable
	{
		private static readonly TimeSpan DEFAULT_REFRESH_INTERVAL = TimeSpan.FromSeconds(1);
		private readonly string consumerId = Guid.NewGuid().ToString();
		private ICloudConsumerEngine engine;
		private bool isStarted = false;
		private object sync = new object();
		private DaemonManager daemonManager;

		private ICloudCustomFactory factory;
		private string serviceId;

		/// <summary>
		/// Last lists from the server, kept between polls so that a network failure can check the
		/// nodes allocated before.
		/// </summary>
		private List<CloudNodeProvision> activeProvisions, creationFailedProvisions;

		public event Action OnServiceStatusChanged;
		public event Action OnServiceFaulted;

		public CloudConsumer(
			ICloudCustomFactory factory,
			string serviceId,
			WCFProxyFactory<ICloudManagementConsumerService> cloudManagement)
		{
			// An empty id breaks into the debugger during development and then throws.
			if (String.IsNullOrEmpty(serviceId))
			{
				Devel.DebuggerBreak();
				throw new ArgumentException("ServiceId must not empty.");
			}

			this.factory = factory;
			this.serviceId = serviceId;

			this.engine = this.factory.CreateConsumerEngine();

			this.CloudManagement = cloudManagement;

			// The task is only added here; it first runs after Start starts the daemon.
			daemonManager = new DaemonManager(this.GetType().Name);
			daemonManager.AddTask("doRefresh", this.doRefresh, DEFAULT_REFRESH_INTERVAL);
		}

		public void Dispose()
		{
			// Order matters: the status subscribers are cleared, then polling stops, then the
			// daemon and the engine are disposed. The null fields make any later doRefresh return
			// early.
			lock (sync)
			{
				this.ResetEventSubscription();
				this.Stop();

				if (daemonManager != null)
				{
					daemonManager.Dispose();
					daemonManager = null;
				}

				if (engine != null)
				{
					engine.Dispose();
					engine = null;
				}
			}
		}

		public string ServiceId { get { return serviceId; } }

		public void Start()
		{
			lock (sync)
			{
				if (isStarted)
					return;
				isStarted = true;

				daemonManager.Start();
				engine.Start(this);
			}
		}

		public void Stop()
		{
			lock (sync)
			{
				if (!isStarted)
					return;

				// Polling stops before the engine does, and clearing isStarted makes any refresh
				// that starts after this point return early.
				daemonManager.Stop();
				isStarted = false;

				engine.Stop();
			}
		}
		
		public WCFProxyFactory<ICloudManagementConsumerService> CloudManagement { get; set; }

		public CloudServiceStatus ServiceStatus { get; private set; }

		public ICloudConsumerEngine CustomEngine
		{
			get { return engine; }
		}



		/// <summary>
		/// Returns early when the object is unconfigured, disposed or stopped. Otherwise the server
		/// sets the next delay; for example, 30 seconds gives the next poll in 30 seconds, and zero
		/// or less gives 10 minutes.
		/// </summary>
		private void doRefresh()
		{
			if (this.CloudManagement == null)
				return;
			if (engine == null)
				return;
			if (!this.isStarted)
				return;

			var refreshInterval = DEFAULT_REFRESH_INTERVAL;
			// If the call throws before setting refreshInterval, the next poll stays one second
			// away.
			try
			{
				CloudServiceStatus serviceStatus;
				using (var cloudManagement = this.CloudManagement.NewProxy())
				{
					cloudManagement.Object.GetServiceInformation(
						factory.CapabilityId,
						serviceId,
						out serviceStatus,
						out activeProvisions,
						out creationFailedProvisions,
						out refreshInterval);
				}

				// Object.Equals handles a null ServiceStatus on the first poll.
				bool changing = !Object.Equals(this.ServiceStatus, serviceStatus);
				this.ServiceStatus = serviceStatus;
				if (changing)
					fireServiceStatusChanged();

				if (engine != null)
				{
					engine.HandleAllocatedServersChanged(
						activeProvisions,
						creationFailedProvisions);
				}
				
			}
			catch (NetworkDownException e)
			{
				// activeProvisions is null until a poll succeeds, so it falls back to an empty
				// list and no fault is raised.
				CloudNodeProvision[] existingNodeProvisions = 
					(this.activeProvisions ?? new List<CloudNodeProvision>())
					.Where(x => x.ExistingNode != null)
					.ToArray();

				// Check whether the allocated nodes are still reachable,
				// report the service as faulted when none of them is
				if (existingNodeProvisions.Length > 0 && reportNodesMightBeDown(existingNodeProvisions).Count == 0)
					fireOnServiceFaultedException();
			}
			catch (Exception e)
			{
				// Let it go
			}

			lock (sync)
			{
				// daemonManager is null once Dispose has run, and the lock keeps this check from
				// racing with it.
				if (daemonManager != null)
				{
					if (refreshInterval > TimeSpan.Zero)
						daemonManager.ModifyTaskInterval("doRefresh", refreshInterval);
					else
					{
						daemonManager.ModifyTaskInterval("doRefresh", TimeSpan.FromMinutes(10));
					}
				}
			}
		}

		private void fireOnServiceFaultedException()
		{
			if (OnServiceFaulted != null)
				OnServiceFaulted();
		}

		/// <summary>
		/// Returns the nodes that the server still confirms, matched by AgentId. It returns an
		/// empty list when there are no nodes or on any failure, and the caller reads an empty list
		/// as every node being down.
		/// </summary>
		private List<CloudNodeInformation> reportNodesMightBeDown(CloudNodeProvision[] nodes)
		{
			nodes = nodes ?? new CloudNodeProvision[0];

			var nodeInfomations = nodes
				.Where(x => x.ExistingNode != null)
				.Select(x => x.ExistingNode);

			if (!nodeInfomations.Any())
				return new List<CloudNodeInformation>();

			try
			{
				var ids = nodeInfomations.Select(x => x.AgentId);

				using (var cloudManagement = this.CloudManagement.NewProxy())
				{
					var valid_nodes = cloudManagement.Object.VerifyCloudNodeInformation(ids.ToArray())
						?? new string[0];

					// Report the nodes which are still running
					return nodeInfomations.Filter(info => valid_nodes.Contains(info.AgentId));
				}
			}
			catch (Exception e)
			{
				// Let it go
			}

			return new List<CloudNodeInformation>();
		}

		private void fireServiceStatusChanged()
		{
			if (OnServiceStatusChanged != null)
				OnServiceStatusChanged();
		}

		/// <summary>
		/// Only OnServiceStatusChanged subscribers are removed; OnServiceFaulted keeps its
		/// handlers.
		/// </summary>
		public void ResetEventSubscription()
		{
			OnServiceStatusChanged = null;
		}
	}
}
