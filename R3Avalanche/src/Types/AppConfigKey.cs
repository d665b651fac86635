/*
 * Keys that name each application path setting. The members have no explicit values, so inserting
 * one renumbers every member after it.
 */
namespace R3.Avalanche.Types
{
    /// <summary>
    /// Keys of the application path settings
    /// </summary>
    public enum AppConfigKey
    {
        TempAppDataPath,
        RoamingAppDataPath,
        LocalAppDataPath,
        HelpPath,
        SpeechPath,
        PluginsPath,
        CachePath,
        RecordingsPath,
        SubmissionUploadPath,
        ContentUploadPath,
        SessionSettingPath,
        ScenarioDesignPath,
        PackagePath
    }
}
