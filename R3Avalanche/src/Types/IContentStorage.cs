using System.ServiceModel;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Get an storage on Filer service partition by category and content ID.
    /// </summary>
    public interface IContentStorage
    {

        /// <summary>
        /// The fixed category of content storage.
        /// </summary>
        string Category { get; }

        /// <summary>
        /// Sets contents on the storage partition
        /// </summary>
        /// <param name="contentId">Content id</param>
        /// <param name="consumableDataFile">Name of the data file to upload.</param>
        /// <param name="forceEncryption">True to encrypt content or false for leaving this to the specific content category</param>
        void SetContentStorage(string contentId, string consumableDataFile, bool forceEncryption);

        /// <summary>
        /// Gets the content from the storage partition.
        /// </summary>
        /// <param name="contentId">Content id</param>
        /// <returns></returns>
        string GetContentStorage(string contentId);

        /// <summary>
        /// Gets the length of the content from the storage partition.
        /// Does not deliver a potential modified length when its been saved during a write transaction yet.
        /// </summary>
        /// <param name="contentId">Content id</param>
        /// <returns>Length of file in bytes.</returns>
        long GetContentLength(string contentId);

        /// <summary>
        /// Copies an entire content to a full new content id.
        /// </summary>
        /// <param name="fromContentId">Source content</param>
        /// <param name="toContentId">Target content</param>
        void CopyContentStorage(string fromContentId, string toContentId);

        /// <summary>
        /// Deletes an entire content based on its content id.
        /// </summary>
        /// <param name="contentId">Content id</param>
        void DeleteContent(string contentId);

        /// <summary>
        /// This can be used by the uploader.
        /// Upload will go from local cache to storage partition on service machine.
        /// Do not directly work on the storage partition to upload files!
        /// </summary>
        /// <param name="contentId">Content id</param>
        /// <returns>An object with all transfer parameters.</returns>
        StorageTransferTicket GetUploadTransferParameter(string contentId);

        /// <summary>
        /// This can be used by a downloader when content is not already cached locally.
        /// Content will be downloaded to the local machine.
        /// Access content afterwards with the standard methods.
        /// </summary>
        /// <param name="contentId">Content id</param>
        StorageTransferTicket GetDownloadTransferParameter(string contentId);

        /// <summary>
        /// Test if content exists.
        /// </summary>
        /// <param name="contentId">Content id</param>
        /// <returns>True if content exists.</returns>
        bool IsContentExists(string contentId);
    }
}
