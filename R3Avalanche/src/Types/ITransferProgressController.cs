/*
 * Tracks one transfer's progress and outcome: byte totals, percentage, rate and time estimate,
 * plus failed, succeeded, cancelled and paused flags. The notify methods record the outcome, while
 * Cancel, Pause and Unpause steer the transfer. OnTransferFinished passes the controller itself,
 * so one handler can serve many transfers.
 */
using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Basic progress displays on downloads etc.
    /// </summary>
    public interface ITransferProgressController
    {
        event Action<ITransferProgressController> OnTransferFinished;

        long TotalTransferSize { get; }
        long SizeTransferred { get; }
        double TransferPercentage { get; }
        bool IsFailed { get; }
        bool IsSucceeded { get; }
        bool IsCancelled { get; }
        bool IsPaused { get; }

        double TransferRateBytesPerSeconds { get; }
        TimeSpan EstimatedCompletionTime { get; }

        string FailureMessage { get; }
        TransferFailureType FailureType { get; }

        void NotifyFailed(string failureMessage, TransferFailureType failureType);
        void NotifySucceeded();
        void Cancel();
        void Pause();
        void Unpause();
    }
}
