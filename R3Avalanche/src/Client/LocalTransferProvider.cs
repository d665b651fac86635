/*
 * Moves content files to and from storage in one of two ways. When the capability is standalone,
 * storage sits on this machine: uploads copy the file to a temp file and hand it to local storage,
 * and downloads simply point the transfer at the file storage returns. Both run inside a
 * TransferDetails callback. Otherwise a ticket is requested from the remote service, and a
 * TransferClient built from the server address, port and security key carries out the transfer and
 * returns its own TransferDetails.
 */
using System;
using System.IO;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client
{
    public class LocalTransferProvider : ITransferProvider
    {
        public TransferDetails UploadFile(ITransferCapability storageCapability, ContentFileStorageLocation storageLocation, StorageTransferTicket transferTicket, string uploadFile)
        {
            if (storageCapability.IsStandalone)
            {
                return TransferDetails.CreateUploadTransfer(Guid.NewGuid().ToString(),
                                                            uploadFile,
                                                            details => startUploadingLocally(storageCapability, details, storageLocation));
            }

            // The remote path has no catch, so a failure to get a ticket or to connect propagates
            // to the caller of UploadFile.
            return startUploadingRemotely(storageCapability, storageLocation, uploadFile);
        }
        void startUploadingLocally(ITransferCapability storageCapability, TransferDetails transferDetails, ContentFileStorageLocation storageLocation)
        {
            try
            {
                transferDetails.SizeTransferred = 0;
                
                var oldName = transferDetails.DataFile;
                // The temp copy keeps the source extension, so the name handed to storage ends the
                // same way as the original.
                var tempName = FileUtils.GetTempFileName(Path.GetExtension(oldName));

                bool isCancelling = false;

                // FileShare.ReadWrite lets the source stay open for writing elsewhere while it is
                // copied.
                using (var inputStream = new FileStream(oldName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var outputStream = new FileStream(tempName, FileMode.Create))
                {
                    Action<float> updateTransferDetails = (progress_percentage) =>
                    {
                        // With a total of 2000 bytes and progress 0.5, this records 1000 bytes
                        // transferred.
                        transferDetails.SizeTransferred = (long)Math.Floor(transferDetails.TotalTransferSize * progress_percentage);

                        if (transferDetails.IsCancelled)
                        {
                            isCancelling = true;
                        }
                    };

                    FileUtils.BlockingCopyStream(inputStream, outputStream, updateTransferDetails, ref isCancelling);
                }
                
                // A cancelled upload returns before reaching storage and reports neither success
                // nor failure.
                if(transferDetails.IsCancelled)
                {
                    return;
                }

                // Storage receives the temp copy, not the original file.
                storageCapability.LocalOnly_UploadToStorage(storageLocation, tempName);

                transferDetails.SizeTransferred = transferDetails.TotalTransferSize;
                transferDetails.FireOnTransferCompletedBeforeCompletedEvent();
                transferDetails.NotifySucceeded();
            }
            catch (Exception ex)
            {
                transferDetails.NotifyFailed(ex.Message, TransferFailureType.General);
            }
        }

        static TransferDetails startUploadingRemotely(ITransferCapability storageCapability, ContentFileStorageLocation fileStorage, string uploadFile)
        {
            // Obtain the upload ticket by communicating with our sim remote service.
            var uploadTicket = storageCapability.Remote_UploadToStorage(fileStorage);

            // The same three capability values build the client on the download path as well.
            var transferClient = new TransferClient(storageCapability.ServerAddress, storageCapability.TransferPort, storageCapability.ServerSecurityKey);
            var result = transferClient.UploadData(uploadTicket, uploadFile);

            return result;
        }

        public TransferDetails DownloadFile(ITransferCapability storageCapability, ContentFileStorageLocation storageLocation, StorageTransferTicket transferTickets)
        {
            // If this is the same PC as the special one that knows all your offline stuff - just use the storage directly!
            if (storageCapability.IsStandalone)
            {
                return TransferDetails.CreateDownloadTransfer(Guid.NewGuid().ToString(),
                                                              details => startDownloadingLocally(details, storageLocation, storageCapability));
            }

            var transferClient = new TransferClient(storageCapability.ServerAddress, storageCapability.TransferPort, storageCapability.ServerSecurityKey);

            var downloadTicket = storageCapability.Remote_DownloadFromStorage(storageLocation);

            return transferClient.DownloadData(downloadTicket);
        }
        void startDownloadingLocally(TransferDetails details, ContentFileStorageLocation fileStorage, ITransferCapability storageCapability)
        {
            try
            {
                 // No bytes are copied here: the transfer's data file becomes whatever path
                 // storage returns, so progress is never updated before success is reported.
                 var downloadFile = storageCapability.LocalOnly_DownloadFromStorage(fileStorage);
                details.SetDataFile(downloadFile);

                details.FireOnTransferCompletedBeforeCompletedEvent();
                details.NotifySucceeded();
            }
            catch (Exception ex)
            {
                details.NotifyFailed(ex.Message, TransferFailureType.General);
            }
        }
    }
}
