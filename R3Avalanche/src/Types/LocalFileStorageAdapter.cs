/*
 * Implements the adapter contract on the local disk. Each record's DirPath becomes an absolute
 * path, with relative paths resolved against the executable's directory, and is passed to
 * System.IO or FileUtils. SaveFile moves the given file into storage, and GetFile hands back a
 * temp copy. Transfer tickets are Local with no parameters.
 */
using System.IO;
using System.Threading.Tasks;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public class LocalFileStorageAdapter : IFileStorageAdapter
    {
        #region IFileStorageAdapter implementation

        public bool FileExists(FileStorageRecord record)
        {
            return System.IO.File.Exists(convertToAbsolutePath(record));
        }

        public bool DirectoryExists(FileStorageRecord record)
        {
            return System.IO.Directory.Exists(convertToAbsolutePath(record));
        }

        public bool IsDirectoryEmpty(FileStorageRecord record)
        {
            return FileUtils.IsDirectoryEmpty(convertToAbsolutePath(record));
        }

        public void DirectoryDelete(FileStorageRecord record)
        {
            FileUtils.DirectoryDelete(convertToAbsolutePath(record));
        }

        public void DirectoryMove(FileStorageRecord fromRecord, FileStorageRecord toRecord)
        {
            string fromPath = convertToAbsolutePath(fromRecord);
            string toPath = convertToAbsolutePath(toRecord);
            System.IO.Directory.Move(fromPath, toPath);
        }

        public void CreateEmptyFile(FileStorageRecord record)
        {
            string filePath = convertToAbsolutePath(record);
            // Missing parent folders are created first, and FileMode.Create truncates an existing
            // file to zero length.
            FileUtils.EnsureDirectoryExists(new FileInfo(filePath).DirectoryName);
            using (new System.IO.FileStream(filePath, FileMode.Create))
            {
            }
        }

        public void SaveFile(FileStorageRecord record, string consumablePluginFile)
        {
            string toPath = convertToAbsolutePath(record);
            // File.Move removes the source file, and it throws if the target already exists or its
            // folder is missing.
            System.IO.File.Move(consumablePluginFile, toPath);
        }

        public string GetFile(FileStorageRecord record, bool useCache)
        {
            string fromPath = convertToAbsolutePath(record);
            string tempFilePath = FileUtils.GetTempFileName();
            // A copy is returned, so callers can change or delete it without touching the stored
            // file.
            System.IO.File.Copy(fromPath, tempFilePath);
            return tempFilePath;
        }

        /// <summary>
        /// Example: DirPath "data/img" is combined with ExecutableDirectory, while a rooted path is
        /// returned unchanged.
        /// </summary>
        private static string convertToAbsolutePath(FileStorageRecord record)
        {
            var path = record.DirPath;
            if (!System.IO.Path.IsPathRooted(path))
            {
                return System.IO.Path.Combine(Utilities.ExecutableDirectory, path);
            }
            return path;
        }

        public long GetFileLength(FileStorageRecord record)
        {
            // FileInfo.Length throws FileNotFoundException when the file is missing.
            return new FileInfo(convertToAbsolutePath(record)).Length;
        }

        public void CopyFile(FileStorageRecord fromRecord, FileStorageRecord toRecord)
        {
            string fromPath = convertToAbsolutePath(fromRecord);
            string toPath = convertToAbsolutePath(toRecord);
            // There is no overwrite, so copying onto an existing file throws IOException.
            System.IO.File.Copy(fromPath, toPath);
          
        }

        public void DeleteFile(FileStorageRecord record)
        {
            FileUtils.FileDelete(convertToAbsolutePath(record));
        }

        public StorageTransferTicket GetUploadTransferParameter(FileStorageRecord record)
        {
            return new StorageTransferTicket(TransferDirectionType.Upload, FileStorageRecordLocation.Local);
        }

        public StorageTransferTicket GetDownloadTransferParameter(FileStorageRecord record)
        {
            return new StorageTransferTicket(TransferDirectionType.Download, FileStorageRecordLocation.Local);
        }

        public void CreateDirectory(FileStorageRecord record)
        {
            FileUtils.EnsureDirectoryExists(convertToAbsolutePath(record));
        }


        public void CopyDirectory(FileStorageRecord fromDirectory, FileStorageRecord targetLocation)
        {
            string fromPath = convertToAbsolutePath(fromDirectory);
            string toPath = convertToAbsolutePath(targetLocation);
            // The cancel flag is a fresh local set to false, so no caller can cancel this copy.
            bool dummy_cancelled = false;
            FileUtils.BlockingCopyDirectory(fromPath, toPath, null, ref dummy_cancelled, true);

        }

        public Task<long> GetDirectorySizeAsync(FileStorageRecord record)
        {
            throw new System.NotImplementedException();
        }

        #endregion IFileStorageAdapter implementation

        /// <summary>
        /// Public wrapper over the private path conversion, for callers outside the adapter.
        /// </summary>
        public string ConvertToAbsolutePath(FileStorageRecord clientStorageLocation)
        {
            return convertToAbsolutePath(clientStorageLocation);
        }

        public string GetLocalDirectoryPath(FileStorageRecord record)
        {
            return convertToAbsolutePath(record);
        }
    }
}
