/*
 * Which part of a scenario's details changed, or Total for the whole.
 */
namespace R3.Avalanche.Types
{
    public enum ScenarioDetailsChangeType
    {
        Total,
        Core,
        Features,
        StartupScript,
        PlayerSettings,
    }
}
