/*
 * Maps each content id to the file record basePath/Category/contentId and forwards every storage
 * call to FileSystemRecordManager. The manager picks the adapter from the base record's location
 * and applies the server owner prefix for S3.
 */
namespace R3.Avalanche.Types
{
    /// <summary>
    /// Generic contents storage driven by FileSystemRecordManager
    ///
    /// It accepts anything File System Record can afford.
    ///
    /// </summary>
    public class GenericContentStorage : IContentStorage
    {
        #region Members
        
        private FileSystemRecordManager fileManager;
        private FileStorageRecord basePath;
        
        #endregion Members

        public string Category { get; private set;}

        #region Constructors

        /// <summary>
        /// The category is stored as given. A null or empty category makes GetSubRecord return a
        /// clone, so content then sits directly under basePath.
        /// </summary>
        public GenericContentStorage(string category, FileStorageRecord basePath, FileSystemRecordManager fileManager)
        {
            this.fileManager = fileManager;
            this.Category = category;
            
            this.basePath = basePath;
        }

        #endregion Constructors

        #region IContentStorage implementation

        
        public void SetContentStorage(string contentId, string consumableDataFile, bool forceEncryption)
        {
            var record = this.getRecord(contentId);
            // How the input file is consumed depends on the adapter. The Local adapter moves it.
            this.fileManager.SaveFile(record, consumableDataFile);

        }

        public string GetContentStorage(string contentId)
        {
            var record = this.getRecord(contentId);
            // Caching is always off, and the Local adapter returns a fresh temp copy rather than
            // the stored file.
            return this.fileManager.GetFile(record, false);
        }

        public long GetContentLength(string contentId)
        {
            var record = this.getRecord(contentId);
            return this.fileManager.GetFileLength(record);
        }

        public void CopyContentStorage(string fromContentId, string toContentId)
        {
            var fromRecord = this.getRecord(fromContentId);
            var toRecord = this.getRecord(toContentId);

            // Both records are built from basePath, and GetSubRecord with a name keeps its
            // Location.
            this.fileManager.DuplicateRecord(fromRecord, toRecord);
        }

        public void DeleteContent(string contentId)
        {
            var record = this.getRecord(contentId);
            this.fileManager.DeleteFile(record);

        }

        public StorageTransferTicket GetUploadTransferParameter(string contentId)
        {
            var record = this.getRecord(contentId);
            return this.fileManager.GetUploadTransferParameter(record);
        }

        public StorageTransferTicket GetDownloadTransferParameter(string contentId)
        {
            var record = this.getRecord(contentId);
            return this.fileManager.GetDownloadTransferParameter(record);
        }

        public bool IsContentExists(string contentId)
        {
            var record = this.getRecord(contentId);
            return this.fileManager.FileExists(record);
        }
        #endregion IContentStorage implementation

        private FileStorageRecord getRecord(string contentId)
        {
            // Example: basePath "data", Category "img" and id "42" give "data/img/42".
            return this.basePath.GetSubRecord(this.Category).GetSubRecord(contentId);
        }
    }
}
