/*
 * Holds a byte buffer in a MarshalByRefObjectPersistent object and moves it in fixed 102,400-byte
 * chunks, so a large payload is passed in pieces rather than as one array. A sender reads
 * NumberOfChunks and calls GetChunk for each index. A receiver calls PrepareToReceive with the
 * total size, then ReceiveChunk per piece, which copies each piece into place and counts bytes for
 * SizeTransferred and TransferPercentage. The MD5 hash is cached and is cleared only when Data is
 * assigned. The status flags call a shared finish notifier when they change.
 */
using System;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// An array class for managing data of an arbitrary size that can be transmitted over .NET remoting.
    /// This solves the issue of byte array limitation of 2GB that gets hit when doing re-entrant calls through remoting.
    /// </summary>
    public class RemotableByteArray : MarshalByRefObjectPersistent
    {
        public RemotableByteArray()
        {
            data = null;
        }

        public RemotableByteArray(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// ASCIIEncoding turns any character outside ASCII into '?'.
        /// </summary>
        public RemotableByteArray(string data)
        {
            if (data != null)
                this.data = new ASCIIEncoding().GetBytes(data);
            else
                this.data = null;
        }

        private long dataLength;

        public long DataLength
        {
            get { return dataLength; }
            set { dataLength = value; }
        }

        /// <summary>
        /// Indicates whether the RemotableByteArray has data.   Necessary because it would
        /// be inefficient to fetch the data across the remoting layer merely to check if it exists
        /// </summary>
        public bool HasData
        {
            get { return data != null; }
        }

        protected byte[] data;

        public byte[] Data
        {
            get { return data; }
            set
            {
                data = value;
                // Clears the cached hash so the next MD5Hash read recomputes it from the new
                // bytes.
                md5hash = null;
            }
        }

        public string MD5Hash
        {
            get
            {
                // Computed lazily on first read and cached; stays null while there is no data.
                if (md5hash == null && data != null)
                {
                    md5hash = FileUtils.CalculateMD5Hash(data);
                }
                return md5hash;
            }
        }
        protected string md5hash;

        /// <summary>
        /// Updates the MD5 hash from the array's current data.
        /// </summary>
        public void UpdateMD5Hash()
        {
            // PrepareToReceive and ReceiveChunk write the buffer without touching the cache, so
            // this recomputes the hash from the bytes as they are now.
            if (data != null)
                md5hash = FileUtils.CalculateMD5Hash(data);
            else
                md5hash = null;
        }

        /// <summary>
        /// For 250,000 bytes: 250,000 / 102,400 = 2.44, rounded up to 3 chunks. With no data,
        /// TransferSize is -1 and this works out to 0.
        /// </summary>
        public int NumberOfChunks { get { return (int)Math.Ceiling(TransferSize / (double)CHUNK_SIZE); } }

        public long TransferSize
        {
            get
            {
                // -1 marks "no data", unlike TotalTransferSize, which reports 0.
                if (data == null)
                    return -1;
                return data.Length;
            }
        }

        protected const int CHUNKS_PER_PROGRESS_UPDATE = 5;

        private int sizeDownloaded;

        /// <summary>
        /// Allocates a fresh zeroed buffer and resets the byte count. It must be called before any
        /// ReceiveChunk.
        /// </summary>
        public void PrepareToReceive(long arraySizeInBytes)
        {
            sizeDownloaded = 0;
            data = new byte[arraySizeInBytes];
        }

        public void ReceiveChunk(int chunkNum, byte[] chunkData)
        {
            sizeDownloaded += chunkData.Length;

            // The offset comes from the chunk index, so chunk 2 lands at byte 204,800 and pieces
            // can arrive in any order.
            Array.Copy(chunkData, 0, data, chunkNum * CHUNK_SIZE, chunkData.Length);

            fireOnProgressUpdated();
        }

        public const int CHUNK_SIZE = 1024 * 100;

        public byte[] GetChunk(int chunkNum)
        {
            // All chunks but the last are full size. For 250,000 bytes, chunks 0 and 1 are 102,400
            // bytes each and chunk 2 is 250,000 - 204,800 = 45,200.
            int chunkLength = chunkNum < this.NumberOfChunks - 1 ? CHUNK_SIZE : data.Length - (this.NumberOfChunks - 1) * CHUNK_SIZE;

            byte[] chunkData = new byte[chunkLength];
            Array.Copy(data, chunkNum * CHUNK_SIZE, chunkData, 0, chunkLength);
            return chunkData;
        }

        #region ITransferProgressController Implementation

        private void fireOnDownloadFinished()
        {
        }

        private void fireOnProgressUpdated()
        {
        }

        public event Action<ITransferProgressController> OnProgressUpdated;
        public event Action<ITransferProgressController> OnTransferFinished;

        public double TotalTransferSize
        {
            get { return (this.data != null) ? this.data.Length : 0; }
        }

        public double SizeTransferred
        {
            get { return this.sizeDownloaded; }
        }

        public double TransferPercentage
        {
            get 
            {
                if (this.data == null)
                    throw new ArgumentException("Can't get the download percentage.");
                // A fraction between 0 and 1, clipped so the count can never report more than the
                // whole.
                return MathUtils.ClipToRange((double)this.sizeDownloaded / (double)this.data.Length, 0.0, 1.0); 
            }
        }

        private bool isFailed = false;
        public bool IsFailed
        {
            get { return this.isFailed; }
            set 
            {
                // Latches: only a change from false to true is recorded and notified, and setting
                // false afterwards is ignored.
                if (!this.isFailed && value)
                {
                    this.isFailed = value;
                    this.fireOnDownloadFinished();
                }
            }
        }

        private bool isComplete = false;
        public bool IsComplete
        {
            get { return this.isComplete; }
            set
            {
                // Any change in either direction is stored and notified.
                if (this.isComplete != value)
                {
                    this.isComplete = value;
                    this.fireOnDownloadFinished();
                }
            }
        }

        private bool isCancelling = false;
        public bool IsCancelling
        {
            get { return isCancelling; }
            set
            {
                // Latches like IsFailed.
                if (!this.isCancelling && value)
                {
                    this.isCancelling = value;
                    this.fireOnDownloadFinished();
                }
            }
        }

        private bool isPaused = false;
        public bool IsPaused
        {
            get { return isPaused; }
            // Changes here trigger no notification.
            set { this.isPaused = value; }

        }

        #endregion

    }
}
