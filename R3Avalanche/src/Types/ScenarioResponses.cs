using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class GetScenarioPermissionsResponse
	{
        /// <summary>
        /// These dictionaries are keyed by detail objects, so lookups depend on those types' Equals
        /// and GetHashCode.
        /// </summary>
        public Dictionary<UserDetails, ScenarioPermissions> UserPermissions { get; set; }
        public Dictionary<GroupDetails, ScenarioPermissions> GroupPermissions { get; set; }

    }

	[Serializable]
	public class GetScenarioResponse
	{
		public ScenarioDetails Scenario { get; set; }
		/// <summary>
		/// Structure and assessment are not sent inline; only transfer tickets for fetching them
		/// accompany the details.
		/// </summary>
		public StorageTransferTicket StructureDownloadTickets { get; set; }
		public StorageTransferTicket AssessmentDownloadTickets { get; set; }
	}

	[Serializable]
	public class GetScenarioListResponse
	{
		/// <summary>
		/// This field is only used to determine when paging at the server side (for Web Service).  Paging is not neccesary for the local implementation.
		/// </summary>
		public int TotalScenariosMatched { get; set; }
        public  ScenarioDetails[] Scenarios { get; set; }
	}

	[Serializable]
	public class ScenarioModificationStateResponse
	{
        public bool EditingLocked { get; set; }
        public string ModifyingUserLogin { get; set; }

    }
}
