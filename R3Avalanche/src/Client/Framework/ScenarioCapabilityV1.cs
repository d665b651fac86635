/*
 * Capability under a scenario objective, linked to its parent by ObjectiveId. A capability tagged
 * "objectivedefault" is an objective's default capability, and it gets different text in reports.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Framework
{
	public class ScenarioCapabilityV1 : ManagedItem
	{
		/// <summary>
		/// Shared placeholder capability whose Guid is Guid.Empty.
		/// </summary>
		public static readonly ScenarioCapabilityV1 NullCapability = new ScenarioCapabilityV1() {Guid = Guid.Empty};

		public Guid ObjectiveId { get; set; }
		public string Description { get; set; }
		public string CapabilityLevel { get; set; }
		public string Tag { get; set; }

		public bool IsObjectiveDefault => Tag == "objectivedefault";

		public string DescriptionForReports
		{
			get
			{
				if (!IsObjectiveDefault)
				{
					return Description;
				}

				return "General";
			}
		}

		public string DescriptionForReportWhenObjectiveNotSeen
		{
			get
			{
				if (!IsObjectiveDefault)
				{
					return Description;
				}

				// Removes every "Meet objective: " in the text, so "Meet objective: Evacuate"
				// becomes "Evacuate".
				return Description.Replace("Meet objective: ", "");
			}
		}
	}
}
