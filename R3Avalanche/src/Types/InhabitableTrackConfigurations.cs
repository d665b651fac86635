/*
 * Fixed sets of track zones, each held in a shared static array that callers can use to say which
 * kinds of track a timeline item may sit on.
 */
namespace R3.Avalanche.Types
{
	public static class InhabitableTrackConfigurations
	{
		public static ScenarioEventZone[] ControlOnly = new ScenarioEventZone[] { ScenarioEventZone.Control };
		public static ScenarioEventZone[] GlobalOnly = new ScenarioEventZone[] { ScenarioEventZone.Global };
		/// <summary>
		/// Three zones, leaving out Control and Person.
		/// </summary>
		public static ScenarioEventZone[] AnyRecipientGroup = new ScenarioEventZone[] { ScenarioEventZone.Global, ScenarioEventZone.Location, ScenarioEventZone.Role };
		public static ScenarioEventZone[] PersonsOnly = new ScenarioEventZone[] { ScenarioEventZone.Person };
		public static ScenarioEventZone[] AllTracks = new ScenarioEventZone[] { ScenarioEventZone.Global, ScenarioEventZone.Location, ScenarioEventZone.Role, ScenarioEventZone.Person };
	}
}
