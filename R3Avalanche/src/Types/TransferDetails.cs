/*
 * Tracks the state of one upload or download: bytes moved, total size, a smoothed transfer rate,
 * an ETA, and flags for success, failure, cancellation and pause. The static factories build
 * either a pending transfer around a worker delegate or one that has already succeeded or failed.
 * StartTransfer runs the worker in the background, and the worker reports back through
 * SizeTransferred and the Notify methods. Each write to SizeTransferred feeds both the ETA
 * calculator and the rate average. Success, a new failure message and cancellation each raise
 * OnTransferFinished, and the pre-completion event is then cleared.
 */
using System;
using System.IO;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public class TransferDetails : ITransferProgressController
    {
        private double transferRateBytesPerSeconds;
        private IETACalculator etaCalculator;
        private float lastUpdatedSizeTransferredValue;
        /// <summary>
        /// MinValue means there is no baseline yet. The next SizeTransferred write only records a
        /// starting point, and the rate reads as 0 until then.
        /// </summary>
        private DateTime lastUpdatedSizeTransferredTimestamp = DateTime.MinValue;
        private bool isStarted;
        private Action<TransferDetails> transferWorker;


        private TransferDetails()
        {
            etaCalculator = new ETACalculator(5, 5.0);
        }

        /// <summary>
        /// The total size is read from the file here, so FileInfo.Length throws if the file does
        /// not exist. Later growth of the file is not picked up unless TotalTransferSize is set
        /// again.
        /// </summary>
        public static TransferDetails CreateUploadTransfer(string transferId, string uploadFile, Action<TransferDetails> transferWorker)
        {
            var fileInfo = new FileInfo(uploadFile);
            return new TransferDetails
            {
                TransferId = transferId,
                TransferDirectionType = TransferDirectionType.Upload,
                DataFile = uploadFile,
                TotalTransferSize = fileInfo.Length,
                isStarted = false,
                transferWorker = transferWorker
            };
        }

        /// <summary>
        /// TotalTransferSize stays 0 until someone sets it. Until then TransferPercentage is 0 and
        /// the ETA calculator gets no updates.
        /// </summary>
        public static TransferDetails CreateDownloadTransfer(string transferId, Action<TransferDetails> transferWorker)
        {
            return new TransferDetails
            {
                TransferId = transferId,
                TransferDirectionType = TransferDirectionType.Download,
                DataFile = null,
                isStarted = false,
                transferWorker = transferWorker
            };
        }

        public static TransferDetails CreateCompletedTransfer(TransferDirectionType transferDirectionType)
        {
            return CreateCompletedTransfer(transferDirectionType, 0);
        }

        public static TransferDetails CreateCompletedTransfer(TransferDirectionType transferDirectionType, long sizeTransferred)
        {
            // In the initializer TotalTransferSize is assigned before SizeTransferred, so the
            // setter sees the real total when it feeds the ETA calculator.
            var transferDetails = new TransferDetails
            {
                TransferId = "",
                TransferDirectionType = transferDirectionType,
                TotalTransferSize = sizeTransferred,
                SizeTransferred = sizeTransferred,
                DataFile = null,
            };

            transferDetails.NotifySucceeded();
            transferDetails.isStarted = true;
            return transferDetails;
        }

        public static TransferDetails CreateFailedTransfer(TransferDirectionType transferDirectionType, string failureMessage)
        {
            var transferDetails = new TransferDetails
            {
                TransferId = "",
                TransferDirectionType = transferDirectionType,
                TotalTransferSize = 0,
                DataFile = null,
            };

            transferDetails.NotifyFailed(failureMessage, TransferFailureType.General);
            transferDetails.isStarted = true;
            return transferDetails;
        }

        public long SizeTransferred
        {
            get => sizeTransferred;
            set
            {
                refreshTransferRateRelated(value);
                sizeTransferred = value;
            }
        }

        private long sizeTransferred;

        private void refreshTransferRateRelated(long newSizeTransferred)
        {
            if (TotalTransferSize > 0)
            {
                // The ETA input is the completed fraction passed through ClipToRange(0.0, 1.0). It
                // is updated on every write, even when the rate step below returns early.
                etaCalculator.Update((float)(newSizeTransferred / (double)TotalTransferSize).ClipToRange(0.0, 1.0));
            }

            // Two writes within the same clock tick would give a zero time difference, so the rate
            // and the baseline are left as they are.
            if (lastUpdatedSizeTransferredTimestamp == DateTime.UtcNow)
            {
                return;
            }

            if (lastUpdatedSizeTransferredTimestamp == DateTime.MinValue)
            {
                transferRateBytesPerSeconds = 0;
            }
            else
            {
                var sizeTransferDiff = newSizeTransferred - lastUpdatedSizeTransferredValue;
                var timeDiff = DateTime.UtcNow - lastUpdatedSizeTransferredTimestamp;
                var transferRateBytesPerSecondsInstant = sizeTransferDiff / timeDiff.TotalSeconds;
                // Exponential moving average that weights the old rate 0.9 and the new sample 0.1.
                // Example: an old rate of 1000 B/s and 5000 bytes in 1 s since the last write give
                // 0.9*1000 + 0.1*5000 = 1400 B/s.
                transferRateBytesPerSeconds = (float)(0.9 * transferRateBytesPerSeconds + 0.1 * transferRateBytesPerSecondsInstant);
            }
            lastUpdatedSizeTransferredTimestamp = DateTime.UtcNow;
            lastUpdatedSizeTransferredValue = newSizeTransferred;
        }

        public event Action<TransferDetails> OnAboutToNotifySuccessfulCompletion;

        public event Action<ITransferProgressController> OnTransferFinished;

        public string DataFile { get; private set; }
        public string TransferId { get; private set; }
        public long TotalTransferSize { get; set; }
        public TransferDirectionType TransferDirectionType { get; private set; }
        public bool IsSucceeded { get; private set; }

        public bool IsFailed => !string.IsNullOrEmpty(FailureMessage);

        public object Tag { get; set; }

        public override string ToString()
        {
            return string.Format("IsComplete={0} IsFinished={1} IsFailed={2} IsPaused={3} IsCanceled={4}",
                                    IsSucceeded, IsFinished, IsFailed, IsPaused, IsCancelled);
        }

        private void fireOnTransferFinished()
        {
            if (OnTransferFinished != null)
            {
                OnTransferFinished(this);
            }
            // Cleared after OnTransferFinished so pre-completion handlers cannot run once the
            // transfer has finished. FireOnTransferCompletedBeforeCompletedEvent must therefore be
            // called before NotifySucceeded.
            OnAboutToNotifySuccessfulCompletion = null;
        }

        public double TransferPercentage
        {
            get
            {
                if (IsSucceeded)
                {
                    return 1.0;
                }
                if (IsFailed)
                {
                    return 0;
                }
                if (TotalTransferSize == 0)
                {
                    return 0;
                }
                return SizeTransferred / (double)TotalTransferSize;
            }
        }

        public void NotifySucceeded()
        {
            // Setting the size to the total runs the rate and ETA update on every call, but the
            // finished event fires only on the first call.
            SizeTransferred = TotalTransferSize;
            if (!IsSucceeded)
            {
                IsSucceeded = true;
                fireOnTransferFinished();
            }
        }

        public TimeSpan EstimatedCompletionTime
        {
            get
            {
                if (IsSucceeded)
                {
                    return TimeSpan.FromSeconds(0);
                }
                if (IsFailed)
                {
                    return TimeSpan.FromSeconds(0);
                }
                // MaxValue means there is no estimate. That happens when no rate has been measured
                // since start, pause or unpause, when the rate is exactly 0, or when
                // etaCalculator.ETAIsAvailable is false.
                if (TransferRateBytesPerSeconds == 0 || !etaCalculator.ETAIsAvailable)
                {
                    return TimeSpan.MaxValue;
                }
                return etaCalculator.ETR;
            }
        }

        public bool IsFinished => IsSucceeded || IsFailed || IsCancelled;

        public string FailureMessage { get; private set; }
        public TransferFailureType FailureType { get; private set; }
        public bool IsCancelled { get; private set; }
        public bool IsPaused { get; private set; }

        public double TransferRateBytesPerSeconds
        {
            get
            {
                if (lastUpdatedSizeTransferredTimestamp == DateTime.MinValue)
                {
                    return 0;
                }
                return transferRateBytesPerSeconds;
            }
        }

        public void NotifyFailed(string failureMessage, TransferFailureType failureType)
        {
            // Fires for each distinct message, so a second, different message raises
            // OnTransferFinished again. A null or empty message still fires the event but leaves
            // IsFailed false, since IsFailed depends only on a non-empty message.
            if (FailureMessage != failureMessage)
            {
                FailureMessage = failureMessage;
                FailureType = failureType;
                fireOnTransferFinished();
            }
        }

        public void StartTransfer()
        {
            // Only the first call starts the worker. It runs through the delegate's BeginInvoke on
            // another thread, so this method returns at once, and any exception the worker throws
            // becomes a General failure.
            if (!isStarted)
            {
                isStarted = true;
                if (transferWorker != null)
                {
                    Action act = () =>
                    {
                        try
                        {
                            transferWorker(this);
                        }
                        catch (Exception ex)
                        {
                            NotifyFailed(ex.Message, TransferFailureType.General);
                        }
                    };
                    act.BeginInvoke(null, null);
                }
            }

        }

        public void Cancel()
        {
            if (!IsCancelled)
            {
                IsCancelled = true;
                fireOnTransferFinished();
            }
        }

        public void Pause()
        {
            // Resetting the baseline keeps paused time out of the next rate sample. The next write
            // sets the average back to 0 and starts a new baseline, so the rate reads 0 until a
            // later write.
            lastUpdatedSizeTransferredTimestamp = DateTime.MinValue;
            IsPaused = true;
        }

        public void Unpause()
        {
            lastUpdatedSizeTransferredTimestamp = DateTime.MinValue;
            IsPaused = false;
        }

        public void FireOnTransferCompletedBeforeCompletedEvent()
        {
            if (OnAboutToNotifySuccessfulCompletion != null)
            {
                OnAboutToNotifySuccessfulCompletion(this);
            }
        }

        public void SetDataFile(string dataFile)
        {
            DataFile = dataFile;
        }

        public void StartAndWait()
        {
            StartTransfer();
            WaitUntilFinished();
        }

        public void WaitUntilFinished()
        {
            // timeout 10 minutes
            Utilities.Wait(TimeSpan.FromMinutes(10),
                                () => !IsFinished,
                                new TimeoutException());
            // Checked once the wait returns, so a succeeded or cancelled transfer returns normally
            // while a failure is thrown as an ArgumentException carrying FailureMessage.
            if (IsFailed)
            {
                throw new ArgumentException(FailureMessage);
            }
        }
    }
}
