/*
 * Picks the content storage for a file storage record. Local records get
 * EncryptedLocalFileContentStorage and AmazonS3 records get GenericContentStorage, both with a new
 * FileSystemRecordManager and the category's enum name.
 */
using System;

namespace R3.Avalanche.Types.StorageAdapters
{
    public static class StorageAdapterUtils
    {
        public static IContentStorage CreateStorageAdapterForDirectory(
            FileStorageRecord fileStorageLocation,
            ICapabilityProvider capabilityProvider,
            StorageContentCategory contentCategory,
            string serverOwnerName)
        {
            // The copy carries over only Location and DirPath from the given record.
            var normalizedRecord = new FileStorageRecord(
                fileStorageLocation.Location,
                fileStorageLocation.DirPath);

            var recordManager = new FileSystemRecordManager(capabilityProvider, serverOwnerName);
            var contentCategory_string = contentCategory.ToString();
            switch (fileStorageLocation.Location)
            {
                case FileStorageRecordLocation.Local:
                    return new EncryptedLocalFileContentStorage(
                        contentCategory_string,
                        normalizedRecord,
                        recordManager);
                case FileStorageRecordLocation.AmazonS3:
                    return new GenericContentStorage(
                        contentCategory_string,
                        normalizedRecord,
                        recordManager);
                // Any location other than Local or AmazonS3 throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
