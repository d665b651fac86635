/*
 * Serializable scenario permission, one per value; Play is 0 and therefore the default.
 */
namespace R3.Avalanche.Types
{
    [System.Serializable]
    public enum ScenarioPermission
    {
        Play,
        Edit,
        Review
    }
}
