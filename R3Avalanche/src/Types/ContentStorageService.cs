/*
 * Serves stored content on a standalone machine. For each call it creates a storage adapter for
 * the location's content category under the one file storage record, then forwards to that adapter
 * by file id. Uploads set an adapter's content from a local file, downloads read it, and a copy
 * reads from the source's adapter and writes through the destination's adapter. Every remote
 * transfer call and CreateTransferClient throws NotSupportedException, and the transfer capability
 * reports a standalone service with no server address, no port and no key. All fields are set once
 * in the constructor.
 */
using System;
using System.ServiceModel;
using R3.Avalanche.Client;
using R3.Avalanche.Types.StorageAdapters;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The storage service of a standalone machine: each content category is kept in its own
    /// content storage under the profile's file storage directory, and transfers are local. One
    /// instance is hosted for every caller.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        UseSynchronizationContext = false,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ContentStorageService : IStorageServiceWCF, ITransferCapability
    {
        /// <summary>
        /// One record for every category; its location is also given as
        /// DefaultClientUploadLocation.
        /// </summary>
        private readonly FileStorageRecord _storageDirectory;
        private readonly ICapabilityProvider _capabilityProvider;
        private readonly string _serverOwnerName;

        public ContentStorageService(FileStorageRecord storageDirectory, ICapabilityProvider capabilityProvider, string serverOwnerName)
        {
            _storageDirectory = storageDirectory;
            _capabilityProvider = capabilityProvider;
            _serverOwnerName = serverOwnerName;
        }

        /// <summary>
        /// A new adapter is made on every call, and only the location's content category selects
        /// it; callers pass the file id themselves.
        /// </summary>
        private IContentStorage getStorage(ContentFileStorageLocation storageLocation)
        {
            return StorageAdapterUtils.CreateStorageAdapterForDirectory(_storageDirectory, _capabilityProvider, storageLocation.ContentCategory, _serverOwnerName);
        }

        #region IStorageServiceWCF

        public string Remote_DownloadFromStorage(string login, ContentFileStorageLocation storageLocation)
        {
            // Here transfers go through the LocalOnly and StandaloneOnly calls instead.
            throw new NotSupportedException("A standalone storage service has no remote transfers.");
        }

        public string Remote_UploadToStorage(string login, ContentFileStorageLocation storageLocation)
        {
            throw new NotSupportedException("A standalone storage service has no remote transfers.");
        }

        /// <summary>
        /// The login is not used; every caller gets the same storage.
        /// </summary>
        public void LocalOnly_Upload(string login, ContentFileStorageLocation storageLocation, string consumableLocalFile)
        {
            LocalOnly_UploadToStorage(storageLocation, consumableLocalFile);
        }

        public string LocalOnly_Download(string login, ContentFileStorageLocation storageLocation)
        {
            return LocalOnly_DownloadFromStorage(storageLocation);
        }

        public void CopyContent(ContentFileStorageLocation source, ContentFileStorageLocation destination)
        {
            // The source adapter's GetContentStorage result goes straight into the destination
            // adapter, so source and destination may be in different categories.
            getStorage(destination).SetContentStorage(destination.FileId, getStorage(source).GetContentStorage(source.FileId), false);
        }

        public void DeleteContent(ContentFileStorageLocation storageLocation)
        {
            getStorage(storageLocation).DeleteContent(storageLocation.FileId);
        }

        /// <summary>
        /// The same upload as LocalOnly_Upload, but without a login.
        /// </summary>
        public void StandaloneOnly_SetContent(ContentFileStorageLocation storageLocation, string consumableLocalFile)
        {
            LocalOnly_UploadToStorage(storageLocation, consumableLocalFile);
        }

        public string StandaloneOnly_GetContent(ContentFileStorageLocation storageLocation)
        {
            return LocalOnly_DownloadFromStorage(storageLocation);
        }

        public bool IsContentExists(ContentFileStorageLocation fileStorageLocation)
        {
            return getStorage(fileStorageLocation).IsContentExists(fileStorageLocation.FileId);
        }

        public StorageTransferTicket GetUploadTicket(ContentFileStorageLocation storageLocation)
        {
            // The ticket is built entirely by the adapter for the file id.
            return getStorage(storageLocation).GetUploadTransferParameter(storageLocation.FileId);
        }

        public StorageTransferTicket GetDownloadTicket(ContentFileStorageLocation storageLocation)
        {
            return getStorage(storageLocation).GetDownloadTransferParameter(storageLocation.FileId);
        }

        #endregion

        #region ITransferCapability

        /// <summary>
        /// These values describe a setup with no server: no address, port 0 and no key.
        /// </summary>
        public bool IsStandalone { get { return true; } }
        public string ServerAddress { get { return null; } }
        public int TransferPort { get { return 0; } }
        public byte[] ServerSecurityKey { get { return null; } }
        public FileStorageRecordLocation DefaultClientUploadLocation { get { return _storageDirectory.Location; } }

        public void LocalOnly_UploadToStorage(ContentFileStorageLocation storageLocation, string consumableUploadLocalFile)
        {
            // Stores the given local file as the content of the file id in the location's
            // category.
            getStorage(storageLocation).SetContentStorage(storageLocation.FileId, consumableUploadLocalFile, false);
        }

        public string LocalOnly_DownloadFromStorage(ContentFileStorageLocation storageLocation)
        {
            // Returns the adapter's result for the file id unchanged.
            return getStorage(storageLocation).GetContentStorage(storageLocation.FileId);
        }

        public string Remote_UploadToStorage(ContentFileStorageLocation storageLocation)
        {
            throw new NotSupportedException("A standalone storage service has no remote transfers.");
        }

        public string Remote_DownloadFromStorage(ContentFileStorageLocation storageLocation)
        {
            throw new NotSupportedException("A standalone storage service has no remote transfers.");
        }

        public TransferClient CreateTransferClient()
        {
            // A standalone service never creates a transfer client.
            throw new NotSupportedException("A standalone storage service has no remote transfers.");
        }

        #endregion
    }
}
