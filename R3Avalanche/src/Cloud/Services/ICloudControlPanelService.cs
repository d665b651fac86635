/*
 * Declares the WCF contract that a control panel uses to read and edit capability configurations,
 * instance manager configurations, resource reservations and server agents, and to read dashboard
 * and maintenance-mode data. Each operation is marked WebInvoke with a wrapped body style, so it
 * can be called over web HTTP with its parameters, and any out values, wrapped in one element per
 * message. Several reads return editor parameter specs through out parameters beside the main
 * object. Those specs are keyed by string. Configurations are looked up by capability id or
 * instance type id, reservations by Guid, and agents by agent id.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace R3.Avalanche.Cloud.Services
{
	[ServiceContract]
	public interface ICloudControlPanelService
	{
		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<string> GetAllCapabilityIds();

		/// <summary>
		/// Returns the configuration for one capability id. The two out dictionaries carry the
		/// editable service preferences and the per-activity resource consumption specs.
		/// </summary>
		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		CloudCapabilityConfiguration GetCloudCapabilityConfiguration(string capabilityId, out Dictionary<string, ParameterSpec<string>> editorServicePreferences, out Dictionary<string, ParameterSpec<CloudResourceUnit>> editorConsumptionPerActivity);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void SaveConfiguration(CloudCapabilityConfiguration configuration);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ResetConfiguration(string capabilityId);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ForceResetLicenseHolder();

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<string> GetInstanceManagerIds();

		/// <summary>
		/// Keyed by instance type id, the same key that the delete operation takes. The out
		/// dictionary holds the parameter specs for editing this configuration.
		/// </summary>
		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		InstanceManagerConfiguration GetInstanceManagerConfiguration(string instanceTypeId, out Dictionary<string, ParameterSpec<string>> editorParameters);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void SaveInstanceManagerConfiguration(InstanceManagerConfiguration configuration);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void DeleteInstanceManagerConfiguration(string instanceTypeId);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void RefreshServerAgent(string agentId);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ShutdownServerAgent(string agentId);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		List<ServerAgentInfo> GetAllServerAgents(bool showAllNodes);

		/// <summary>
		/// Looks the reservation up by its Guid and returns the editor parameter specs for it
		/// through the out dictionary.
		/// </summary>
		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		CapabilityResourceReservation GetResourceReservation(Guid reservationId, out Dictionary<string, ParameterSpec<string>> editorParameters);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void SaveResourceReservation(CapabilityResourceReservation reservation);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		Dictionary<string, ParameterSpec<string>> GetDefaultServiceSettings(string capabilityId);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void DeleteResourceReservation(Guid reservationId);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		IList<CapabilityResourceReservation> GetAllResourceReservation();

		/// <summary>
		/// Has no return value: all five results, from the agent info to its event logs, come back
		/// through out parameters in the wrapped response.
		/// </summary>
		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void GetServerAgentDetails(string agentId, out ServerAgentInfo agentInfo, out ServerAgentProvision agentProvision, out IList<CloudNodeProvision> allocatedProvisions, out IList<UtilisationLog> utilisationLog, out IList<CloudEventLog> eventLogs);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		CloudDashboardData GetDashboardData();

		/// <summary>
		/// The expected end time is nullable, so a caller has to handle the case where no end time
		/// is given.
		/// </summary>
		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		bool GetMaintenanceModeEnabled(out DateTime? expectedMaintenanceEndTime);

		/// <summary>
		/// The estimated downtime is given in whole minutes.
		/// </summary>
		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void SetMaintenanceModeEnabled(bool isEnabled, int estimatedDownTimeInMinutes);

		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UpdateEC2AMI(string amazonInstanceTypeId, string ec2AmiId);


	}
}
