/*
 * Standard timeline names, each equal to its member name. Const values are compiled into callers,
 * so changing one needs those callers rebuilt.
 */
namespace R3.Avalanche.Types
{
    public static class TimelineName
    {
        public const string ScenarioRegion = "ScenarioRegion";

        public const string SessionHistory = "SessionHistory";

        public const string SessionMarkings = "SessionMarkings";

        public const string CustomScenarioRegion = "CustomScenarioRegion";

        public const string CustomSessionMarkings = "CustomSessionMarkings";

        public const string LookaheadTimeline = "LookaheadTimeline";
    }
}
