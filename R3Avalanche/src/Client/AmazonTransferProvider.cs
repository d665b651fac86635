/*
 * Runs uploads and downloads against Amazon storage, using the URLs carried in a transfer ticket's
 * parameters. The public methods only build a TransferDetails with a fresh GUID and a callback;
 * the private start methods do the blocking HTTP work when that callback is invoked. The outcome
 * is reported through the TransferDetails: progress while copying, then success or failure.
 * Uploads PUT the file to the pre-signed S3 URL. Downloads try the CloudFront URL first when one
 * is present and fall back to the S3 URL.
 */
using R3.Avalanche.Types;
using System;
using System.IO;
using System.Net;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Client
{
    public class AmazonTransferProvider : ITransferProvider
    {
        #region ITransferProvider implementation

        public TransferDetails UploadFile(ITransferCapability storageCapability, ContentFileStorageLocation storageLocation, StorageTransferTicket transferTicket, string uploadFile)
        {
            // The callback captures the ticket, so the start method can later read its S3 URL for
            // the TransferDetails it receives.
            return TransferDetails.CreateUploadTransfer(Guid.NewGuid().ToString(), uploadFile, (transferDetails) => startUploadFile(transferDetails, transferTicket));
        }

        void startUploadFile(TransferDetails transferDetails, StorageTransferTicket transferTicket)
        {
            try
            {
                //open a web connection to the supplied web address
                var httpWebRequest = WebRequest.Create(transferTicket.Parameters[StorageTransferParameterKey.S3_PreSignedURL]) as HttpWebRequest;
                // With write buffering off and ContentLength set to the file size, HttpWebRequest
                // streams the body instead of holding the whole file in memory, so the length must
                // match the bytes actually written.
                httpWebRequest.Method = "PUT";
                httpWebRequest.AllowWriteStreamBuffering = false;
                httpWebRequest.ContentLength = new FileInfo(transferDetails.DataFile).Length;
                // Each timeout is 10*60*1000 ms = 600000 ms, that is ten minutes.
                httpWebRequest.ReadWriteTimeout = 10*60*1000;
                httpWebRequest.ContinueTimeout = 10*60*1000;
                httpWebRequest.Timeout = 10*60*1000;

                const int bufferSize = 64 * 1024;

                //open the connection and send the file up in chunks of bufferSize
                using (var fileReader = File.Open(transferDetails.DataFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var requestStream = httpWebRequest.GetRequestStream())
                {
                    bool cancel = false;

                    Action<float> updateTransferDetails = (progress) =>
                    {
                        // Progress is a fraction of the whole, so 0.25 of a 4000-byte transfer
                        // records 1000 bytes.
                        transferDetails.SizeTransferred = (long)Math.Floor(progress * transferDetails.TotalTransferSize);

                        if (transferDetails.IsCancelled)
                        {
                            // Setting this shared flag is how the copy loop, which takes it by
                            // ref, learns to stop.
                            cancel = true;
                        }
                        {
                            requestStream.Flush();
                        }
                    };

                    FileUtils.BlockingCopyStream(fileReader, requestStream, null, updateTransferDetails, ref cancel, null, bufferSize);

                    // On cancel the method returns before reading the response and reports neither
                    // success nor failure.
                    if (cancel)
                    {
                        return;
                    }
                }

                //make sure we get a response from the remote site and store it in an object
                using (var httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    // Any response other than 200 OK throws here, and the catch below turns it
                    // into a failure notification.
                    if (httpWebResponse == null || httpWebResponse.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Remotion.Linq.Utilities.ArgumentEmptyException("Error during uploading content to amazon.");
                    }
                }

                // Progress is forced to the full size so that it reads 100% even if the last
                // callback rounded down.
                transferDetails.SizeTransferred = transferDetails.TotalTransferSize;
                transferDetails.FireOnTransferCompletedBeforeCompletedEvent();
                transferDetails.NotifySucceeded();
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
                transferDetails.NotifyFailed(ex.Message, TransferFailureType.General);
            }
        }

        public TransferDetails DownloadFile(ITransferCapability storageCapability, ContentFileStorageLocation storageLocation, StorageTransferTicket transferTicket)
        {
            return TransferDetails.CreateDownloadTransfer(Guid.NewGuid().ToString(), transferDetails => startDownloadFile(transferDetails, transferTicket));
        }

        void startDownloadFile(TransferDetails transferDetails, StorageTransferTicket transferTicket)
        {
            // When CloudFront delivery fails, the error is only logged, and control falls through
            // to the S3 attempt.
            if (transferTicket.Parameters.ContainsKey(StorageTransferParameterKey.CloudFront_URL))
            {
                try
                {
                    Utilities.BlockingDownloadWithHttpGet(transferTicket.Parameters[StorageTransferParameterKey.CloudFront_URL], transferDetails, false);
                    return;
                }
                catch (Exception ex)
                {
                    Devel.CriticalWriteException(ex);
                }
            }

            try
            {
                // Only a failure of this final attempt is reported to the TransferDetails.
                Utilities.BlockingDownloadWithHttpGet(transferTicket.Parameters[StorageTransferParameterKey.S3_PreSignedURL], transferDetails);
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
                transferDetails.NotifyFailed(ex.Message, TransferFailureType.General);
            }
        }

        #endregion
    }
}
