/*
 * How a scenario is played: alone, or in a group as participant or facilitator.
 */
namespace R3.Avalanche.Types
{
    public enum ScenarioPlayMode
    {
        SoloParticipant,

        GroupParticipant,

        GroupFacilitator,
    }
}
