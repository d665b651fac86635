/*
 * Time windows for a criterion, from any time to spans after a given event.
 */
namespace R3.Avalanche.Types
{
    public enum TimeCriterionRange
    {
        //Whole simulation run.
        AnyTime,

        BetweenSpecifiedAndFollowingEvent,

        WithinDurationFollowingEvent,

        AnyTimeFollowingSpecifiedEvent
    }
}
