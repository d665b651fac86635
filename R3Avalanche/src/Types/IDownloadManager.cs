/*
 * Declares a download manager that fetches content into a local cache. Single items are addressed
 * by storage category and content id, and scenario content by a ScenarioKey. Both kinds can be
 * started, cancelled or waited on until finished, and checked for being in progress.
 */
using R3.Avalanche.Core;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// One delegate type serves both OnDownloadProgressUpdated and OnDownloadFinished, so a single
    /// handler method can subscribe to either.
    /// </summary>
    public delegate void OnProgressUpdatedHandler(DownloadTransferDetails details);

    /// <summary>
    /// Monitors downloads of file to cache
    /// </summary>
    public interface IDownloadManager
    {
        event OnProgressUpdatedHandler OnDownloadProgressUpdated;
        event OnProgressUpdatedHandler OnDownloadFinished;
        bool DisablesServerCacheCheck { get; set; }

        DownloadTransferDetails BeginDownload(StorageContentCategory category, string contentId);

        void CancelDownload(StorageContentCategory category, string contentId);

        void DownloadAndBlockUntilFinish(StorageContentCategory category, string contentId, out string cache_name);

        void DownloadAndBlockUntilFinish(StorageContentCategory category, string contentId, out string cache_name, out FileDetailsInfo fileDetails);

        /// <summary>
        /// Each overload adds one more piece: first the cache file name, then the file details,
        /// then a flag that skips a server call when possible.
        /// </summary>
        void DownloadAndBlockUntilFinish(StorageContentCategory category, string contentId, out string cache_name, out FileDetailsInfo fileDetails, bool avoidServerCallIfPossible);

        string GetCacheFilename(StorageContentCategory category, string contentId);

        string GetCacheFilename(StorageContentCategory category, string contentId, out FileDetailsInfo fileDetails, bool avoidServerCallIfPossible);

        bool IsDownloading(FileDetailsInfo details);


        ITransferProgressController BeginDownload(ScenarioKey scenarioKey);

        void CancelDownload(ScenarioKey scenarioKey);

        void DownloadAndBlockUntilFinish(ScenarioKey scenarioKey);

        bool IsContentCached(ScenarioKey scenarioKey);

        bool IsDownloading(ScenarioKey scenarioKey);

        Set<string> GetRequiredDownload(ScenarioKey scenarioKey);

    }
}
