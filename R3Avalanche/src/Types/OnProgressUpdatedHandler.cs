/*
 * Reports one transfer's progress together with the download manager that raised it.
 */
namespace R3.Avalanche.Types
{
    public delegate void OnProgressUpdatedHandler(IDownloadManager sender, ITransferProgressController controller);
}
