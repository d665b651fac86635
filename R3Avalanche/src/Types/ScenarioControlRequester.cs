/*
 * Whether scenario control was asked for by a user or by a trigger.
 */
namespace R3.Avalanche.Types
{
    public enum ScenarioControlRequester
    {
        UserRequested,
        TriggerRequested,
    }
}
