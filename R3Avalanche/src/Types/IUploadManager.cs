using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public interface IUploadManager : IDisposable
    {
        /// <summary>
        /// OwnerIds and UploadWarningsList return List&lt;T&gt;, which has no locking of its own.
        /// Hold Sync around reads when uploads run on another thread.
        /// </summary>
        List<UploadDetails> OwnerIds { get; }
        UploadDetails ActiveUpload { get; }
        bool IsUploadFailed { get; }

        /// <summary>
        /// Takes the same ownerId form as CreateDeferredSubmissionUpload: a SHA512 of the login,
        /// not the login itself.
        /// </summary>
        void PrioritizeOwner(string ownerId);

        /// <summary>
        /// The value is an int, so the highest limit is about 2 GB/s. For example, 1 MB/s is
        /// 1048576.
        /// </summary>
        int BandwidthLimitInBytesPerSecond { get; set; }

        event EventHandler OnUploadWarningsListChanged;
        List<string> UploadWarningsList { get; }

        /// <summary>
        /// Both figures are free bytes as longs, taken before and after the quota change.
        /// </summary>
        void NotifyAvailableStorageQuotaChanged(long bytesFreeBefore, long bytesFreeAfter);

        void NotifyUploadRetryRequested();

        Object Sync { get; }

        /// <summary>
        /// Submits the provided file for deferred uploading, as associated with the specified owner.
        /// Upon completion, the upload manager will take control of this file and delete when done
        /// with it. There is no way to specify a category nor priority, since the upload manager
        /// will just upload the file in the most optimal way possible.
        /// If this same file (same contents - based on SHA512 comparison) has already been deferred
        /// uploaded before by the same user, then no copy of the file is made and the existing
        /// copy is checked to see if it is submitted yet. If not, then it will stay in the queue
        /// as if it had been enqueued now. If already submitted, the file will remain that status
        /// and the passed-in file will be deleted.
        /// </summary>
        /// <param name="ownerId">SHA512 of the user login (note that this is not the login itself)</param>
        /// <param name="fileType">Type of file that this otherwise featureless stream represents</param>
        /// <param name="uploadFile">Output param for which file to write this upload into. Initialized as existing file for faster IO</param>
        /// <returns>SHA512 of this file, otherwise known as "contentId"</returns>
        string CreateDeferredSubmissionUpload(string ownerId, FileType fileType, out string uploadFile);

        /// <summary>
        /// Checks if the content download needs to be downloaded in the server first
        /// </summary>
        bool IsContentExists(string contentId);

        /// <summary>
        /// Blocks until the upload ends and reports progress through uploadProgressHandler.
        /// </summary>
        void UploadContentAndBlock(string contentId, string uploadFile, string category, UploadProgressHandler uploadProgressHandler);

        void UploadContentAndBlock(FileDetailsInfo fileDetailsInfo, string dataFile, UploadProgressHandler uploadProgressHandler);

        /// <summary>
        /// cancelling is passed by ref, so the method reads the caller's own variable and can see a
        /// value set later from another thread.
        /// </summary>
        void UploadContentAndBlock(FileDetailsInfo fileDetailsInfo, string dataFile, UploadProgressHandler uploadProgressHandler, ref bool cancelling);

        /// <summary>
        /// Returns an UploadToken instead of blocking.
        /// </summary>
        UploadToken UploadContentAsync(FileDetailsInfo fileDetailsInfo, string dataFile);
    }
}
