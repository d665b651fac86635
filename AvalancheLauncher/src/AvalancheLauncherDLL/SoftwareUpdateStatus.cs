/*
 * States of a software update, from not yet checked through download and apply.
 */
namespace AvalancheLauncherDLL
{
    public enum SoftwareUpdateStatus
    {
        NotYetChecked,
        NoUpdates,
        UpdatesAvailable,
        UpdatesDownloading,
        UpdatesDownloaded,
        UpdatesApplying,
        UpdatesApplied,
        UpdatesFailed
    }
}
