using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A wrapper around the ITransferProgressController and
    /// TransferProgressWindow (thread-safe) for starting
    /// a new progress dialog with its own thread.
    /// </summary>
    public interface ITransferProgressDialogWorker
    {
        event TransferProgressHandler OnTransferProgress;

        /// <summary>
        /// These getters have no setters, so the implementation fixes the thread name, title,
        /// message, transfer action and start argument.
        /// </summary>
        string ThreadName
        {
            get;
        }

        string DialogTitle
        {
            get;
        }

        string Message
        {
            get;
        }

        ActionWithResult<bool, Object> DoTransfer
        {
            get;
        }

        Object ThreadStartArgs
        {
            get;
        }

        /// <summary>
        /// Cancel is the only member that acts.
        /// </summary>
        void Cancel();
    }
}
