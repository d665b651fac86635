/*
 * Declares the filer service's WCF contracts. A listener callback receives storage quota figures.
 * The duplex service contract is what clients call to update content, get download parameters, and
 * read, list and delete submission and content file details. Through the same contract they check
 * whether content exists, copy library content into inject-specific content, and signal a time
 * that is safe for recalculating disk usage.
 */
using System.ServiceModel;
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    public interface IFilerServiceListener : IReconnectibleClient
    {
        /// <summary>
        /// Used, free and maximum storage arrive together as long byte counts in one one-way call,
        /// so a listener can update all three at once.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void HandleIncomingStorageQuotaUpdate(long usedStorageSizeInBytes, long freeStorageSizeInBytes, long maxStorageSizeInBytes);
    }

    [ServiceContract(CallbackContract = typeof(IReconnectibleClient))]
    public interface IFilerServiceWCF : IAvalancheDuplexServiceWcf, IReconnectibleService, IPingableService
    {
        [OperationContract]
        UpdateContentResponse UpdateContent(string currentUser, StorageContentCategory contentCategory, FileDetailsInfo detailsInfo);

        [OperationContract]
        StorageTransferTicket GetDownloadParameter(StorageContentCategory contentCategory, string contentID);

        [OperationContract]
        void DeleteSubmissionFile(string login, string fileId, bool isSilently);

        [OperationContract]
        void DeleteContentFile(string contentId);

        [OperationContract]
        FileDetailsInfo GetSubmissionFileDetailsInfo(string login, string fileId);

        [OperationContract]
        FileDetailsInfo[] GetSubmissionsFileDetailsInfo(string user, Set<string> fileIDs);
        
        /// <summary>
        /// The params array lets a caller pass any number of file types directly; passing none
        /// gives an empty array.
        /// </summary>
        [OperationContract]
        FileDetailsInfo[] GetLibraryContentFileList(string login, params FileType[] types);

        [OperationContract]
        void UpdateContentFileDetailsOnly(string login, FileDetailsInfo fileDetails);

        [OperationContract]
        FileDetailsInfo GetContentFileDetailsInfo(string login, string fileId);

        [OperationContract]
        FileDetailsInfo[] GetContentsFileDetailsInfo(string user, string[] fileIds);

        [OperationContract]
        List<FileDetailsInfo> GetContentFileDetailsOnlyInTheLibraryFromHash(string login, string md5hash);
        
        [OperationContract]
        bool ContentFileExists(string login, string fileId);

        [OperationContract]
        void CreateInjectSpecificContentFromLibrary(string login, string fromContentId, string toContentId);

        [OperationContract]
        void NotifySafeTimeForDiskSpaceRecalculation();
    }
}
