/*
 * Turns an elapsed session time into a scenario date and time, using the scenario type.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
  public interface ISessionToScenarioTimeConverter
  {
    DateTime GetScenarioTimeFrom(ScenarioType scenarioType, TimeSpan sessionTime);
	}
}
