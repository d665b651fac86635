/*
 * Routes file and directory operations on FileStorageRecord values to one adapter per storage
 * location. The Local adapter is always registered, and the S3 adapter only when a capability
 * provider reports S3 as usable. Each public method first rewrites the record with
 * AdjustServerOwner, which prefixes S3 paths with ServerOwnerName, then looks up the adapter by
 * the record's Location and forwards the call. A location with no adapter makes the dictionary
 * lookup throw KeyNotFoundException, and operations on two records require both to be in the same
 * location.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public class FileSystemRecordManager
    {
        /// <summary>
        /// The bucket name is taken from the provider, or is null when there is no provider.
        /// </summary>
        public FileSystemRecordManager(ICapabilityProvider capabilityProvider, string serverOwnerName) : this(capabilityProvider, serverOwnerName,capabilityProvider != null ? capabilityProvider.Amazon_S3BucketName : null)
        {
            
        }
        
        public string ServerOwnerName { get; private set; }

        /// <summary>
        /// The dictionary is keyed by location and is filled only in the constructor.
        /// </summary>
        private Dictionary<FileStorageRecordLocation, IFileStorageAdapter> registeredAdapters = new Dictionary<FileStorageRecordLocation, IFileStorageAdapter>();

        public FileSystemRecordManager(ICapabilityProvider capabilityProvider, string serverOwnerName, string s3BucketName)
        {
            ServerOwnerName = serverOwnerName;

            registeredAdapters[FileStorageRecordLocation.Local] = new LocalFileStorageAdapter();

            // With no provider, or with S3 not usable, only Local records can be handled.
            if (capabilityProvider != null && capabilityProvider.IsAmazonS3Usable)
            {
                using (new SpeedProfiler("FileSystemRecordManager() - Creating amazon manager"))
                {
                    // The provider's client is cast to AmazonS3Client, so a client of any other
                    // type throws InvalidCastException here.
                    registeredAdapters[FileStorageRecordLocation.AmazonS3] = new AmazonS3FileStorageAdapter(s3BucketName, (Amazon.S3.AmazonS3Client)capabilityProvider.Amazon_S3Client);
                }
                
            }
            
         
        }

        /// <summary>
        /// This lets callers fail early with NotSupportedException, instead of the
        /// KeyNotFoundException the dispatching methods would raise.
        /// </summary>
        public void EnsureSupportLocation(FileStorageRecordLocation location)
        {
            if (!registeredAdapters.ContainsKey(location))
            {
                throw new System.NotSupportedException(string.Format("Location {0} is not supported by this file manager.", location));
            }
        }

        public bool DirectoryExists(FileStorageRecord record)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            return registeredAdapters[record.Location].DirectoryExists(record);
        }

        public bool FileExists(FileStorageRecord record)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            return registeredAdapters[record.Location].FileExists(record);
        }

        public bool IsDirectoryEmpty(FileStorageRecord record)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            return registeredAdapters[record.Location].IsDirectoryEmpty(record);
        }

        public void DirectoryDelete(FileStorageRecord record)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            registeredAdapters[record.Location].DirectoryDelete(record);
        }

        public void DirectoryMove(FileStorageRecord fromRecord, FileStorageRecord toRecord)
        {
            fromRecord = fromRecord.AdjustServerOwner(ServerOwnerName);
            toRecord = toRecord.AdjustServerOwner(ServerOwnerName);

            // The check runs after owner adjustment. AdjustServerOwner never changes Location, so
            // the result matches checking before.
            if (fromRecord.Location != toRecord.Location)
            {
                throw new System.NotImplementedException("Moving between different location is not implemented.");
            }
            registeredAdapters[fromRecord.Location].DirectoryMove(fromRecord, toRecord);
        }

        public void CreateEmptyFile(FileStorageRecord record)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            registeredAdapters[record.Location].CreateEmptyFile(record);
        }

        public void SaveFile(FileStorageRecord record, string consumablePluginFile)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            // How the input file is consumed depends on the adapter. The Local adapter moves it,
            // so it is gone afterwards.
            registeredAdapters[record.Location].SaveFile(record, consumablePluginFile);

        }

        public string GetFile(FileStorageRecord record, bool useCacheFile)
        {
            
            record = record.AdjustServerOwner(ServerOwnerName);
            return registeredAdapters[record.Location].GetFile(record, useCacheFile);
        }

        public long GetFileLength(FileStorageRecord record)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            return registeredAdapters[record.Location].GetFileLength(record);
        }

        public async Task<long> GetFolderSize(FileStorageRecord record)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            return await registeredAdapters[record.Location].GetDirectorySizeAsync(record);
        }
        public void DuplicateRecord(FileStorageRecord fromRecord, FileStorageRecord toRecord)
        {
            // This copies a single file. The same-location check comes before adjustment, which
            // gives the same outcome because Location is unchanged by it.
            if (fromRecord.Location != toRecord.Location)
            {
                throw new System.NotImplementedException("Copying between different location is not implemented.");
            }

            fromRecord = fromRecord.AdjustServerOwner(ServerOwnerName);
            toRecord = toRecord.AdjustServerOwner(ServerOwnerName);

            registeredAdapters[fromRecord.Location].CopyFile(fromRecord, toRecord);
        }


        public void CopyDirectory(FileStorageRecord fromDirectory, FileStorageRecord targetLocation)
        {
            if (fromDirectory.Location != targetLocation.Location)
            {
                throw new System.NotImplementedException("Copying between different location is not implemented.");
            }

            fromDirectory = fromDirectory.AdjustServerOwner(ServerOwnerName);
            targetLocation = targetLocation.AdjustServerOwner(ServerOwnerName);

            registeredAdapters[fromDirectory.Location].CopyDirectory(fromDirectory, targetLocation);
        }

        public void DeleteFile(FileStorageRecord record)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            registeredAdapters[record.Location].DeleteFile(record);
        }
        public StorageTransferTicket GetUploadTransferParameter(FileStorageRecord record)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            return registeredAdapters[record.Location].GetUploadTransferParameter(record);
        }

        public StorageTransferTicket GetDownloadTransferParameter(FileStorageRecord record)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            return registeredAdapters[record.Location].GetDownloadTransferParameter(record);
        }

        public void CreateDirectory(FileStorageRecord record)
        {
            record = record.AdjustServerOwner(ServerOwnerName);
            registeredAdapters[record.Location].CreateDirectory(record);
        }

        public string GetLocalDirectoryPath(FileStorageRecord record)
        {
            // Only Local records are accepted, which also keeps the cast below valid: the Local
            // key always holds a LocalFileStorageAdapter. Owner adjustment leaves Local records
            // unchanged.
            if (record.Location != FileStorageRecordLocation.Local)
            {
                throw new System.NotSupportedException();
            }
            
            record = record.AdjustServerOwner(ServerOwnerName);
            return ((LocalFileStorageAdapter)registeredAdapters[record.Location]).GetLocalDirectoryPath(record);
        }
    }
}
