/*
 * Pairs a running transfer with the details of the file it moves, so whoever holds the pair can
 * read the file's metadata or cancel through Cancel, which forwards to TransferDetails.
 */
namespace R3.Avalanche.Types
{
    public class DownloadTransferDetails
    {
        public FileDetailsInfo FileDetailsInfo;
        public TransferDetails TransferDetails;
        public DownloadTransferDetails(TransferDetails transfer, FileDetailsInfo details)
        {
            TransferDetails = transfer;
            FileDetailsInfo = details;
        }

        public void Cancel()
        {
            TransferDetails.Cancel();
        }
    }
}
