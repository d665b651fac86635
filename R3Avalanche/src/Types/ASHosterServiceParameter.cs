/*
 * Holds the string names of parameters passed to the active session hoster service, and an enum of
 * its setting keys. Because each name is a const, its value is compiled into every assembly that
 * references it. A changed value therefore takes effect there only after those assemblies are
 * rebuilt.
 */
namespace R3.Avalanche.Types
{
    /// <summary>
    /// Names of the parameters passed to the active session hoster service
    /// </summary>
    public static class ASHosterServiceParameter
    {
        public const string ASHOSTER_PARAM_AVSERVER_HOSTNAME = "AvServerHostname";
        public const string PREINIT_SESSION_WCF_HOST = "PreInitSessionWCFHost";
        public const string ASHOSTER_PARAMS_SCENARIO_LAST_MODIFIED_OA_DATE = "ScenarioLastModifiedOADate";
        public const string ASHOSTER_PARAMS_SESSION_DETAILS = "SessionDetails";
        public const string ASHOSTER_PARAMS_PLUGIN_CACHE_KEY = "PluginCacheKey";
        public const string ASHOSTER_PARAM_SESSION_ID = "SessionId";
        public const string ASHOSTER_PARAM_SESSIONCREATIONTYPE = "SessionCreationType";
        public const string ASHOSTER_PARAMS_RUNTIME_CONFIGURATION = "RuntimeConfiguration";
        public const string ASHOSTER_PARAM_SCENARIO_TYPE = "ScenarioType";
        public const string ASHOSTER_PARAM_SCENARIOPLAYING_TRANSFER_ID = "ScenarioPlayingTransferId";
        public const string ASHOSTER_PARAM_STRUCTURE_DOWNLOAD_PARAMETERS = "StructureDownloadParameters";
        public const string ASHOSTER_PARAM_PLUGIN_TRANSFER_ID = "PluginTransferId";
    }

    /// <summary>
    /// Keys of the settings of the active session hoster service
    /// </summary>
    public enum ASHosterServiceSettingKey
    {
        /// <summary>
        /// Setting keys are enum members, kept apart from the string parameter names above. With no
        /// explicit values they are numbered 0, 1 and 2 in order.
        /// </summary>
        SessionType,
        UsesPlugins,
        NumberOfRoles
    }
}
