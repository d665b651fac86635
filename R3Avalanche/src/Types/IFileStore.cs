/*
 * Declares a file store that lists file details by type, with or without a category filter. It
 * reads, saves, deletes and duplicates entries, finds library entries by MD5 hash, and reports the
 * bytes it uses.
 */
using System.Collections.Generic;
using R3.Avalanche.Core;

namespace R3.Avalanche.Types
{
    public interface IFileStore : IAvailabilityTestable
    {
        FileDetailsInfo[] GetFileList(string category, FileType type);
        
        FileDetailsInfo[] GetFileListExcludingCategory(string category, FileType type);

        FileDetailsInfo[] GetFileList(FileType type);

        void SaveFileDetailsOnly(FileDetailsInfo fileDetails);

        FileDetailsInfo DeleteFile(string fileId, bool isSilently);

        FileDetailsInfo GetFileDetailsOnly(string fileID);
        
        List<FileDetailsInfo> GetFileDetailsOnlyInLibraryFromHash(string md5hash);

        bool FileExists(string fileID);

        FileDetailsInfo DuplicateContent(string fromContent, string toContent, bool overwriteIfExists);

        long UsedStorageInBytes { get; }
    }
}
