/*
 * Event payload naming the scenario ids whose permissions changed, gathered from the params array
 * into a Set.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
	public class ScenarioPermissionChangedEventArgs
	{
		Set<int> scenarioIds;

		public ScenarioPermissionChangedEventArgs(params int[] scenarioIds)
		{
			this.scenarioIds = new Set<int>(scenarioIds);
		}

		public Set<int> ScenarioIds
		{
			get
			{
				return scenarioIds;
			}
		}
	}
}
