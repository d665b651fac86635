/*
 * Holds an exercise's scenario objectives and capabilities in two lists. The constructor creates
 * both lists, so neither is null. DebugString numbers the objectives from 1 and lists their
 * descriptions.
 */
using System.Collections.Generic;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client.Framework
{
	public class ObjectivesV1ScenarioData
	{
		public string DebugString
		{
			get
			{
				StringBuilder sb = new StringBuilder();

				sb.AppendLine("Scenario Data " + DebugInstanceId);

				sb.AppendLine("Objectives: " + Objectives.Count);
				int i = 1;
				foreach (ScenarioObjectiveV1 obj in Objectives)
				{
					sb.AppendLine(string.Format("{0}: {1}", i++, obj.Description));
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Each instance gets its own short id, which tells apart debug dumps from different
		/// instances.
		/// </summary>
		public string DebugInstanceId = GuidUtils.NewShortGuidString();

		public ObjectivesV1ScenarioData()
		{
			Objectives = new List<ScenarioObjectiveV1>();
			Capabilities = new List<ScenarioCapabilityV1>();
		}

		public List<ScenarioObjectiveV1> Objectives { get; set; }
		public List<ScenarioCapabilityV1> Capabilities { get; set; }
	}
}
