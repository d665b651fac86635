/*
 * A handle for one file upload, shared between the code that requests it and the code that
 * performs it. The requester calls Start to mark it ready and may call Cancel. The performer
 * reports through NotifyStarted, NotifyProgress and one of the three NotifyFinish methods, each of
 * which updates the public state before raising the matching event with null EventArgs. Cancel
 * only raises OnUploadCancelling; the upload counts as finished only once a NotifyFinish call
 * arrives.
 */
using System;

namespace R3.Avalanche.Types
{
    public class UploadToken
    {
        public FileDetailsInfo FileDetails { get; private set; }
        public string DataFile { get; private set; }

        #region Visibility into state of the transfer

        public bool IsStarted { get; private set; }
        public bool IsCancelling { get; private set; }
        public bool IsFinished { get; private set; }
        public bool IsSucceeded { get; private set; }
        public Exception FailureReason { get; private set; }
        public double SizeTransferred { get; private set; }
        public double TransferSize { get; private set; }
        public bool IsReadyToStart { get; private set; }

        /// <summary>
        /// Fraction done, so 250 of 1000 gives 0.25. Before any progress report TransferSize is 0,
        /// so Progress reads 1.
        /// </summary>
        public double Progress
        {
            get
            {
                if(TransferSize != 0)
                    return SizeTransferred/TransferSize;

                //Avoid divide by 0
                return 1;
            }
        }
        #endregion 

        public event EventHandler OnUploadStarted;
        public event EventHandler OnUploadProgress;
        public event EventHandler OnUploadCancelling;
        public event EventHandler OnUploadFinished;

        public UploadToken(FileDetailsInfo fileDetails, string dataFile)
        {
            FileDetails = fileDetails;
            DataFile = dataFile;

            IsStarted = false;
            IsFinished = false;
            IsCancelling = false;
        }

        /// <summary>
        /// Marks the token as cancelling and notifies listeners; IsFinished stays false until the
        /// performer calls NotifyFinishCancelled.
        /// </summary>
        public void Cancel()
        {
            IsCancelling = true;
            if(OnUploadCancelling != null)
                OnUploadCancelling(this, null);
        }

        /// <summary>
        /// Only sets IsReadyToStart and raises no event; NotifyStarted is what sets IsStarted.
        /// </summary>
        public void Start()
        {
            IsReadyToStart = true;
        }

        public void NotifyStarted()
        {
            IsStarted = true;
            if (OnUploadStarted != null)
                OnUploadStarted(this, null);
        }

        public void NotifyProgress(double sizeTransferred, double transferSize)
        {
            SizeTransferred = sizeTransferred;
            TransferSize = transferSize;
            if (OnUploadProgress != null)
                OnUploadProgress(this, null);
        }

        /// <summary>
        /// Each finish method sets IsFinished, IsSucceeded and FailureReason together before
        /// raising OnUploadFinished, so handlers read a consistent outcome.
        /// </summary>
        public void NotifyFinishSuccess()
        {
            IsFinished = true;
            IsSucceeded = true;
            FailureReason = null;
            if (OnUploadFinished != null)
                OnUploadFinished(this, null);
        }

        public void NotifyFinishCancelled()
        {
            IsFinished = true;
            IsSucceeded = false;
            // A cancel is reported as a failure carrying an UploadCancelledException, so handlers
            // can tell it from other failures by type.
            FailureReason = new UploadCancelledException();
            if (OnUploadFinished != null)
                OnUploadFinished(this, null);
        }

        public void NotifyFinishFailure(Exception reason)
        {
            IsFinished = true;
            IsSucceeded = false;
            FailureReason = reason;
            if (OnUploadFinished != null)
                OnUploadFinished(this, null);
        }

    }
}
