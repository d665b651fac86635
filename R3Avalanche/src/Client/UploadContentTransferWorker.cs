/*
 * Runs one content upload for a transfer progress dialog worker. ThreadStartArgs returns the
 * UploadRequest that doTransfer expects as its argument, and DoTransfer exposes doTransfer as a
 * delegate. doTransfer blocks inside the client system's upload manager while progress callbacks
 * are forwarded as TransferProgress events. Cancel only sets a flag that the upload manager reads
 * by reference.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client
{
    public class UploadContentTransferWorker : MarshalByRefObjectPersistent, ITransferProgressDialogWorker
    {
        const string THREAD_NAME = "Exercise Content Upload";
        const string DIALOG_TITLE = "Uploading Exercise Content";
        
        
        private IClientSystem clientSystem;
        private UploadRequest request;
        private string message;
        /// <summary>
        /// Passed to the upload manager by ref, so a Cancel made while the upload blocks changes
        /// the very field the manager reads.
        /// </summary>
        private bool isCancelling;

        public UploadContentTransferWorker(IClientSystem clientSystem, UploadRequest request)
        {
            this.clientSystem = clientSystem;
            this.request = request;
            message = "Uploading...";
        }

        #region ITransferProgressDialogWorker Members

        public event TransferProgressHandler OnTransferProgress;

        public string ThreadName
        {
            get { return THREAD_NAME; }
        }

        public string DialogTitle
        {
            get { return DIALOG_TITLE; }
        }

        public string Message
        {
            get { return message; }
        }

        public object ThreadStartArgs
        {
            get { return request; }
        }

        #endregion

        #region ICancellableActivity Members

        public void Cancel()
        {
            isCancelling = true;
        }

        #endregion

        public ActionWithResult<bool, object> DoTransfer
        {
            get
            {
                return doTransfer;
            }
        }

        private bool doTransfer(object uploadRequestObject)
        {
            if (!(uploadRequestObject is UploadRequest))
            {
                // Any argument that is not an UploadRequest, including null, is rejected before
                // anything is sent.
                throw new ArgumentOutOfRangeException("uploadRequestObject", uploadRequestObject, "upload content thread was started with an invalid upload request");
            }

            // A Cancel that came before the transfer began stops it here without calling the
            // upload manager.
            if (isCancelling)
            {
                throw new TransferCancelledException("The upload is cancelled.");
            }

            UploadRequest req = (UploadRequest)uploadRequestObject;

            try
            {
                clientSystem.UploadManager
                        .UploadContentAndBlock(req.FileDetailsInfo,
                                req.DataFile, handleRemotingTransferProgress, ref isCancelling);
            }
            catch (UploadCancelledException exc)
            {
                // Cancellation reported by the upload manager is rethrown as
                // TransferCancelledException, keeping the original as the inner exception.
                throw new TransferCancelledException("Transfer cancelled by user.", exc);
            }

            return true;
        }

        private void handleRemotingTransferProgress(double sizeTransferred, double transferSize)
        {
            if (OnTransferProgress != null)
            {
                // Sizes arrive as doubles and are truncated to long, so 1536.7 becomes 1536.
                OnTransferProgress(new TransferProgress((long)sizeTransferred, (long)transferSize));
            }
        }

    }
}
