/*
 * Markers a timeline icon can carry, such as warning or error flags.
 */
namespace R3.Avalanche.Types
{
    public enum TimelineIconTreatment
    {
        WarningFlag,

        ErrorFlag,

        ConditionsFlag,

        SideEffectsFlag,

        CrossedOut,
    }
}
