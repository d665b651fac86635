/*
 * A process-wide hub that routes file uploads and downloads to a transfer provider chosen by the
 * storage location named in the transfer ticket. A single instance is created lazily under a lock,
 * and its constructor registers one provider each for local and Amazon S3 storage. After
 * construction, the provider table is only read.
 */
using System.Collections.Generic;
using R3.Avalanche.Client;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    public class TransferProviderHub
    {
        private TransferProviderHub()
        {
            providers[FileStorageRecordLocation.Local] = new LocalTransferProvider();
            providers[FileStorageRecordLocation.AmazonS3] = new AmazonTransferProvider();
        }

        public static TransferProviderHub MainInstance
        {
            get
            {
                // The lock makes sure concurrent first callers all get the same instance.
                lock (mainInstanceLock)
                {
                    if (mainInstance == null)
                    {
                        mainInstance = new TransferProviderHub();
                    }

                    return mainInstance;
                }
            }
        }

        /// <summary>
        /// Dispatches on the ticket's Location; a location with no registered provider makes the
        /// dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public TransferDetails UploadFile(ITransferCapability storageCapability, string uploadFile, 
            StorageTransferTicket transferTickets, ContentFileStorageLocation storageLocation)
        {
            FileStorageRecordLocation transferType = transferTickets.Location;

            // The provider takes its arguments in a different order from this method, with
            // storageLocation before the ticket.
            return providers[transferType].UploadFile(storageCapability, storageLocation, transferTickets, uploadFile);
        }

        /// <summary>
        /// Uses the same location-based dispatch and the same missing-provider behaviour as
        /// UploadFile.
        /// </summary>
        public TransferDetails DownloadFile(ITransferCapability storageCapability, StorageTransferTicket transferTickets,
            ContentFileStorageLocation storageLocation)
        {
            FileStorageRecordLocation transferType = transferTickets.Location;

            return providers[transferType].DownloadFile(storageCapability, storageLocation, transferTickets);
        }

        private static readonly object mainInstanceLock = new object();
        private static TransferProviderHub mainInstance = null;

        private readonly Dictionary<FileStorageRecordLocation, ITransferProvider> providers = new Dictionary<FileStorageRecordLocation, ITransferProvider>();
    }
}
