/*
 * Identifies each application screen, with None (0) as the default. Values are implicit and follow
 * declaration order, so inserting a member renumbers every later one; SessionConnect, for example,
 * is currently 23.
 */
namespace R3.Avalanche.Types
{
    public enum ScreenID
    {
        None,

        Login,

        PluginSynchronization,

        Welcome,

        Player,

        TabletopPlayer,

        PlayModeSelect,

        ScenarioSelect,

        SessionAdmin,

        GroupSessionJoin,

        GroupSessionResume,

        ScenarioManagement,

        DesignScenario,

        SessionSelect,

        AssessSession,

        DebriefSession,

        GroupEnrol,

        SoloEnrol,

        Users,

        ReportsMenu,

        ReportParameters,

        ReportViewer,

        SystemConfigurationScreen,

        SessionConnect,
    }
}
