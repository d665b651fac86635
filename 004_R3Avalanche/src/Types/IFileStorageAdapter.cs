using System.Threading.Tasks;

namespace R3.Avalanche.Types
{

    public interface IFileStorageAdapter
    {

        bool FileExists(FileStorageRecord record);
        bool DirectoryExists(FileStorageRecord record);
        bool IsDirectoryEmpty(FileStorageRecord record);
        void DirectoryDelete(FileStorageRecord record);
        void DirectoryMove(FileStorageRecord fromRecord, FileStorageRecord toRecord);
        void CreateEmptyFile(FileStorageRecord record);
        void SaveFile(FileStorageRecord record, string consumablePluginFile);
        string GetFile(FileStorageRecord record, bool useCache);
        long GetFileLength(FileStorageRecord record);
        void CopyFile(FileStorageRecord fromRecord, FileStorageRecord toRecord);

        void DeleteFile(FileStorageRecord record);
        
        StorageTransferTicket GetUploadTransferParameter(FileStorageRecord record);
        StorageTransferTicket GetDownloadTransferParameter(FileStorageRecord record);
        
        void CreateDirectory(FileStorageRecord record);

        void CopyDirectory(FileStorageRecord fromDirectory, FileStorageRecord targetLocation);

        Task<long> GetDirectorySizeAsync(FileStorageRecord record);
    }
}
