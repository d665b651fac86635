using System.Security.Policy;
using System.Threading.Tasks;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// @brief Avalanche Filer Service - Adapter Interface holding the primary file operation definition.
    /// 
    /// 
    /// This class provides a common interface for the many different file system storage types.
    /// </summary>
    public interface IFileStorageAdapter
    {
        /// <summary>
        /// Check if a specific file exists.
        /// </summary>
        /// <param name="record">File storage data set</param>
        /// <returns>True if file exists.</returns>
        bool FileExists(FileStorageRecord record);

        /// <summary>
        /// Check if a specific directory exists.
        /// </summary>
        /// <param name="record">File storage data set</param>
        /// <returns>True if directory exists.</returns>
        bool DirectoryExists(FileStorageRecord record);

        /// <summary>
        /// Check if the specified directory is empty.
        /// </summary>
        /// <param name="record">File storage data set</param>
        /// <returns>True if the directory has no files or subdirectories in it.</returns>
        bool IsDirectoryEmpty(FileStorageRecord record);

        /// <summary>
        /// Deletes a directory and all its subdirectories and files.
        /// </summary>
        /// <param name="record">File storage data set</param>
        void DirectoryDelete(FileStorageRecord record);

        /// <summary>
        /// Moves a whole directory including all subdirectories and files to a new location
        /// </summary>
        /// <param name="fromRecord">Source</param>
        /// <param name="toRecord">Target</param>
        void DirectoryMove(FileStorageRecord fromRecord, FileStorageRecord toRecord);

        /// <summary>
        /// Create a new and empty file consuming no space.
        /// </summary>
        /// <param name="record">File storage data set</param>
        void CreateEmptyFile(FileStorageRecord record);

        /// <summary>
        /// Method to save a file from the local machine to the filer service
        /// </summary>
        /// <param name="record">File storage data set</param>
        /// <param name="consumablePluginFile"></param>
        void SaveFile(FileStorageRecord record, string consumablePluginFile);

        /// <summary>
        /// Returns the filename for the OpInjectContent object
        /// </summary>
        /// <param name="record">File storage data set</param>
        /// <param name="useCache"></param>
        /// <returns></returns>
        string GetFile(FileStorageRecord record, bool useCache);

        /// <summary>
        /// Get the length of the file in bytes.
        /// Does not deliver a potential modified length when its been saved during a write transaction yet.
        /// </summary>
        /// <param name="record">File storage data set</param>
        /// <returns>Length of the file in bytes.</returns>
        long GetFileLength(FileStorageRecord record);

        /// <summary>
        /// Copies whole file to a new file name.
        /// </summary>
        /// <param name="fromRecord">Source file</param>
        /// <param name="toRecord">Target file</param>
        void CopyFile(FileStorageRecord fromRecord, FileStorageRecord toRecord);

        /// <summary>
        /// Deletes an entire file using its identification key.
        /// </summary>
        /// <param name="record">File storage data set</param>
        void DeleteFile(FileStorageRecord record);

        /// <summary>
        /// Method will be used by the uploader service to interact with the transfer methods.
        /// </summary>
        /// <param name="record">File storage data set</param>
        /// <returns>An object with all transfer parameters.</returns>
        StorageTransferTicket GetUploadTransferParameter(FileStorageRecord record);

        /// <summary>
        /// Method will be used by the uploader service to interact with the transfer methods.
        /// </summary>
        /// <param name="record">File storage data set</param>
        /// <returns>An object with all transfer parameters.</returns>
        StorageTransferTicket GetDownloadTransferParameter(FileStorageRecord record);

        /// <summary>
        /// Creates a directory.
        /// </summary>
        /// <param name="record">File storage data set</param>
        void CreateDirectory(FileStorageRecord record);

        /// <summary>
        /// Copies a directory and all its files and subdirectories.
        /// </summary>
        /// <param name="fromDirectory">Directory to copy</param>
        /// <param name="targetLocation">Directory where 'fromDirectory' will be copied to</param>
        void CopyDirectory(FileStorageRecord fromDirectory, FileStorageRecord targetLocation);

        /// <summary>
        /// Get directory size
        /// </summary>
        /// <param name="record">File storage data set</param>
        /// <returns>Task returning length of the directory in bytes</returns>
        Task<long> GetDirectorySizeAsync(FileStorageRecord record);
    }
}
