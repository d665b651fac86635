/*
 * Kinds of scenario feature, from Location (0) through WhiteboardImage (7), then All (8).
 */
namespace R3.Avalanche.Types
{
    public enum ScenarioFeatureType
    {
        Location,

        Role,

        PresentationSite,

        Robot,

        Variable,

        RadioChannel,

        ProcedureDocument,

        WhiteboardImage,

        All
    }
}
