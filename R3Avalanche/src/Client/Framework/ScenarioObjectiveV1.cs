/*
 * Scenario objective record holding only a description.
 */
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Framework
{
	public class ScenarioObjectiveV1 : ManagedItem
	{
		public string Description { get; set; }
	}
}
