/*
 * Tracks a multi-file upload for one owner: a queue of files still to send, a set of files done,
 * byte counts and an interrupt flag.
 */
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public class UploadDetails
    {
        public readonly string OwnerId;
        public readonly StorageContentCategory storageContentCategory;
        public HashSet<string> UploadedFiles = new HashSet<string>();
        public Queue<string> FilesQueue = new Queue<string>();

        public double TotalTransferSize;
        public double PreviouslyTransferred;
        public double CurrentlyTransferred;
        public double SizeTransferred { get { return PreviouslyTransferred + CurrentlyTransferred; } }
        /// <summary>
        /// Gives a fraction of TotalTransferSize: 300 previously plus 200 current out of 1000 gives
        /// 0.5. A total of 0 or less gives 0.
        /// </summary>
        public double TransferPercentage
        {
            get
            {
                if(TotalTransferSize > 0)
                    return SizeTransferred/TotalTransferSize;
                return 0;
            }
        }

        private bool isInterrupted;

        public UploadDetails(string ownerId, StorageContentCategory storageContentCategory, double totalTransferSize, Set<string> files)
        {
            OwnerId = ownerId;
            this.storageContentCategory = storageContentCategory;
            TotalTransferSize = totalTransferSize;
            // Replaces the field initializer's empty queue with the given files in their
            // enumeration order; UploadedFiles starts empty.
            FilesQueue = new Queue<string>(files);
        }

        /// <summary>
        /// One-way flag: nothing here clears it once set.
        /// </summary>
        public void Interrupt()
        {
            isInterrupted = true;
        }

        public bool IsInterrupted { get { return isInterrupted; } }
    }
}
