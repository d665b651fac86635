/*
 * Immutable snapshot of bytes transferred out of a total, with kilobyte views, a completion
 * fraction, a text form and a check against a newer snapshot.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public struct TransferProgress
    {
        private readonly long transferredBytes;
        private readonly long totalBytes;

        public TransferProgress(long transferredBytes, long totalBytes)
        {
            this.transferredBytes = transferredBytes;
            this.totalBytes = totalBytes;
        }

        public long TransferredBytes
        {
            get { return transferredBytes; }
        }

        /// <summary>
        /// Integer division truncates, so 1,500 bytes gives 1 KB.
        /// </summary>
        public long TransferredKilobytes
        {
            get { return transferredBytes/1024; }
        }

        public long TotalBytes
        {
            get { return totalBytes; }
        }

        public long TotalKilobytes
        {
            get { return totalBytes / 1024; }
        }

        /// <summary>
        /// Returns a fraction from 0 to 1, not a percentage: 512 of 2048 bytes gives 0.25.
        /// </summary>
        public float PercentageComplete
        {
            get
            {
                if (totalBytes == 0)
                    return 1f; // it's only zero when it's been staged already

                return (float)transferredBytes / totalBytes;
            }
        }

        public override string ToString()
        {
            // The percent here uses integer math, so 512*100/2048 gives 25; a zero total prints
            // 100.
            return string.Format("TransferProgress {0}k/{1}k, {2:F0}%", transferredBytes/1024, totalBytes/1024,
                                 totalBytes == 0 ? 100 : transferredBytes*100/totalBytes);
        }

        /// <summary>
        /// True if the other snapshot has a larger total or more bytes done. For example, 100 of
        /// 1000 against 50 of 2000 is true because the total grew.
        /// </summary>
        public bool IsLessUpToDateThan(TransferProgress new_progress)
        {
            return totalBytes < new_progress.totalBytes || transferredBytes < new_progress.transferredBytes;
        }
    }
}
