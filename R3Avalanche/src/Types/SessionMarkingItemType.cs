/*
 * Kinds of item a session marking can hold, from comments and points to observations.
 */
namespace R3.Avalanche.Types
{
    public enum SessionMarkingItemType
    {
        Comment,

        Points,

        Label,

        Correct,

        Incorrect,

        Ideas,

        Observation,
    }
}
