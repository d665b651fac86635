/*
 * Stores each content id as a file in a per-category folder, either as a plain file or as a
 * key-XORed copy whose name ends in .DAE. Writing one form deletes the other, so normally only one
 * form exists per id, and getExistingStorageFilePath prefers the plain file if both are present.
 * Reads return the plain file's own path, or decrypt the .DAE file into a new temp file.
 * encryptDecryptContentChunk both encrypts and decrypts, because XOR with the same key stream
 * undoes itself. Its key comes from getSecretKeys, which works from the content id's file name, so
 * no key is stored.
 */
using System;
using System.IO;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public class EncryptedLocalFileContentStorage : IContentStorage
    {
        #region Members

        private FileSystemRecordManager fileManager;
        private string basePath;

        #endregion Members

        #region Constants

        /// <summary>
        /// This suffix goes on the file name made from the content id, and its presence is how
        /// copyContentStorage tells the encrypted form from the plain one.
        /// </summary>
        private const string ENCRYPTED_CONTENT_EXTENSION = ".DAE";

        #endregion Constants

        #region Constructors

        /// <summary>
        /// Only basePath.DirPath is kept, and files are handled with plain local file calls under
        /// DirPath/Category. A null category becomes an empty string, and Path.Combine then leaves
        /// files directly in DirPath.
        /// </summary>
        public EncryptedLocalFileContentStorage(string category, FileStorageRecord basePath, FileSystemRecordManager fileManager)
        {
            this.fileManager = fileManager;
            this.Category = category ?? "";
            this.basePath = basePath.DirPath;
            // Reading storageDirectory creates the category folder, so the folder exists as soon
            // as the storage is built.
            var dummy = this.storageDirectory;
        }

        #endregion Constructors

        #region IContentStorage implementation

        public string Category { get; private set; }

        public void SetContentStorage(string contentId, string consumableDataFile, bool forceEncryption)
        {
            this.setContentStorage(contentId, consumableDataFile, forceEncryption);
        }

        public string GetContentStorage(string contentId)
        {
            return this.getContentStorage(contentId);
        }

        public long GetContentLength(string contentId)
        {
            return this.getContentLength(contentId);
        }

        public void CopyContentStorage(string fromContentId, string toContentId)
        {
            this.copyContentStorage(fromContentId, toContentId);
        }

        public void DeleteContent(string contentId)
        {
            // Both forms are deleted, so no stale copy survives whichever one was stored.
            FileUtils.FileDelete(getStorageEncryptedFilePath(contentId));
            FileUtils.FileDelete(getStorageUnencryptedFilePath(contentId));
        }

        public StorageTransferTicket GetUploadTransferParameter(string contentId)
        {
            // The ticket is Local with an empty parameter set, whatever the content id.
            return new StorageTransferTicket(TransferDirectionType.Upload, FileStorageRecordLocation.Local);
        }

        public StorageTransferTicket GetDownloadTransferParameter(string contentId)
        {
            return new StorageTransferTicket(TransferDirectionType.Download, FileStorageRecordLocation.Local);
        }


        public bool IsContentExists(string contentId)
        {
            // This is true when either the plain or the .DAE file exists.
            return getExistingStorageFilePath(contentId) != null;
        }

        #endregion IContentStorage implementation

        #region Private methods

        private void copyContentStorage(string fromContent, string toContent)
        {
            var source_file = getExistingStorageFilePath(fromContent);

            // When the source file is not found, the else branch deletes both forms of the target,
            // so the copy leaves the target without content too.
            if (FileUtils.FileExists(source_file))
            {
                // The extension decides the branch. A plain source is copied byte for byte, while
                // a .DAE source must be re-keyed because each content id has its own key.
                if (!source_file.EndsWith(ENCRYPTED_CONTENT_EXTENSION))
                {
                    // Copy content without encryption.
                    var toPath = this.getStorageUnencryptedFilePath(toContent);
                    // Overwrite is true, so an existing plain target is replaced.
                    System.IO.File.Copy(source_file, toPath,true);
                }
                else
                {
                    // decrypt and encrypt again
                    copyEncryptedContentStorage(fromContent, toContent);
                    // Any old plain target is removed so it cannot take precedence over the new
                    // .DAE copy in getExistingStorageFilePath.
                    FileUtils.FileDelete(getStorageUnencryptedFilePath(toContent));

                }
            }
            else
            {
                FileUtils.FileDelete(getStorageEncryptedFilePath(toContent));
                FileUtils.FileDelete(getStorageUnencryptedFilePath(toContent));
            }

        }
        private void setContentStorage(string contentId, string consumableDataFile, bool forceEncryption)
        {
            // After one form is written the other is deleted, so an id never keeps both forms.
            if (forceEncryption == false)
            {
                setContentStorageUnencrypted(contentId, consumableDataFile);
                FileUtils.FileDelete(this.getStorageEncryptedFilePath(contentId));
            }
            else
            {
                setContentStorageEncrypted(contentId, consumableDataFile);
                FileUtils.FileDelete(this.getStorageUnencryptedFilePath(contentId));
            }
        }

        /// <summary>
        /// The plain file is checked first, then the .DAE file. The encrypted file has the
        /// content's length because the XOR works byte for byte. FileInfo errors are swallowed, so
        /// a result of 0 also means that neither form exists.
        /// </summary>
        private long getContentLength(string contentId)
        {
            try
            {
                var info = new FileInfo(this.getStorageUnencryptedFilePath(contentId));
                if (info.Exists)
                {
                    return info.Length;
                }
            }
            catch (Exception)
            {

            }
            try
            {
                var info = new FileInfo(this.getStorageEncryptedFilePath(contentId));
                if (info.Exists)
                {
                    return info.Length;
                }
            }
            catch (Exception)
            {

            }

            return 0;
        }
        /// <summary>
        /// For a plain file the stored file's own path is returned, so callers touch the stored
        /// copy. For a .DAE file a decrypted temp copy is returned. The result is null when neither
        /// form exists.
        /// </summary>
        private string getContentStorage(string contentId)
        {
            bool existsUnencrypted = FileUtils.FileExists(getStorageUnencryptedFilePath(contentId));

            string storedFilePath;

            if (existsUnencrypted)
            {
                storedFilePath = getContentStorageUnencrypted(contentId);
            }
            else
            {
                storedFilePath = getContentStorageEncrypted(contentId);
            }
            return storedFilePath;
        }

        private void setContentStorageUnencrypted(String contentId, string dataFile)
        {
            var storedFilePath = getStorageUnencryptedFilePath(contentId);

            if (FileUtils.FileExists(storedFilePath))
            {
                // remove existing content
                FileUtils.FileDelete(storedFilePath);
            }

            // A null or empty dataFile only clears the existing content.
            if (string.IsNullOrEmpty(dataFile))
            {
                return;
            }

            // The file is moved rather than copied, so the caller's file is gone afterwards.
            FileUtils.FileMove(dataFile, storedFilePath, true);
        }

        private string getContentStorageUnencrypted(String contentId)
        {
            var storedFilePath = getStorageUnencryptedFilePath(contentId);
            if (!FileUtils.FileExists(storedFilePath))
            {
                return null;
            }
            return storedFilePath;
        }

        /// <summary>
        /// Streams the source .DAE file into the target .DAE file, removing the source key and
        /// applying the target key to each chunk in place, so no plain copy reaches the disk.
        /// FileMode.Create truncates an existing target.
        /// </summary>
        private void copyEncryptedContentStorage(string fromContent, string toContent)
        {
            bool cancel_copy = false;

            string source_path = getStorageEncryptedFilePath(fromContent);
            string target_path = getStorageEncryptedFilePath(toContent);

            using (var fromStream = new FileStream(source_path, FileMode.Open))
            {
                using (var toStream = new FileStream(target_path, FileMode.Create))
                {
                    int source_secret_key_counter = 0;
                    var source_secret_key = getSecretKeys(fromContent);

                    int target_secret_key_counter = 0;
                    var target_secret_key = getSecretKeys(toContent);

                    // Each key has its own counter captured by the lambda. Both key positions
                    // therefore keep running across chunk boundaries instead of restarting at 0
                    // for each chunk.
                    var handler = new CopyStreamChunkProcess((buffer, read_count) =>
                    {
                        encryptDecryptContentChunk(buffer, read_count, source_secret_key, ref source_secret_key_counter);
                        encryptDecryptContentChunk(buffer, read_count, target_secret_key, ref target_secret_key_counter);

                    });
                    FileUtils.BlockingCopyStream(fromStream, toStream, null, ref cancel_copy, handler);
                }
            }
        }

        private void setContentStorageEncrypted(string contentId, string consumableDataFile)
        {
            var encryptedFilePath = getStorageEncryptedFilePath(contentId);

            if (FileUtils.FileExists(encryptedFilePath))
            {
                // remove existing content
                FileUtils.FileDelete(encryptedFilePath);
            }

            // Empty input clears the stored content and returns before the existence check.
            if (string.IsNullOrEmpty(consumableDataFile))
            {
                return;
            }

            // This check runs after the old .DAE file was deleted, so a missing input file still
            // leaves the id without encrypted content.
            if (!FileUtils.FileExists(consumableDataFile))
            {
                throw new ArgumentException(string.Format("File {0} doesn't exists",consumableDataFile));
            }
            using (FileStream from = new FileStream(consumableDataFile, FileMode.Open))
            {
                using (FileStream to = new FileStream(encryptedFilePath, FileMode.Create))
                {
                    bool cancel_copy = false;
                    int secret_key_counter = 0;
                    byte[] key_bytes = getSecretKeys(contentId);

                    var handler = new CopyStreamChunkProcess((buffer,read_count) =>
                    {
                        encryptDecryptContentChunk(buffer, read_count, key_bytes, ref secret_key_counter);
                    });
                    FileUtils.BlockingCopyStream(from, to, null, ref cancel_copy, handler);
                }
            }
            // The input file is deleted only after both streams are closed, matching the move used
            // for plain storage.
            FileUtils.FileDelete(consumableDataFile);
        }

        /// <summary>
        /// XORs the first read_count bytes with the key, continuing from secret_key_counter and
        /// wrapping at the key length. Example with a 512-byte key: a 700-byte chunk starting at 0
        /// uses key bytes 0 to 511 and then 0 to 187, which leaves the counter at 188 for the next
        /// chunk. Applying it again from the same start restores the bytes.
        /// </summary>
        private void encryptDecryptContentChunk(byte[] buffer, int read_count, byte[] key_bytes,
            ref int secret_key_counter)
        {
            for (int i = 0; i < read_count; i++)
            {
                buffer[i] ^= key_bytes[secret_key_counter++];
                secret_key_counter %= key_bytes.Length;
            }
        }

        private string getContentStorageEncrypted(string contentId)
        {
            var encryptedFilePath = getStorageEncryptedFilePath(contentId);
            if (!FileUtils.FileExists(encryptedFilePath))
            {
                return null;
            }

            // Each call writes to a new temp file. The .DAE file is opened read-only with
            // FileShare.Read, so other readers can open it at the same time.
            string decryptedFilePath = FileUtils.GetTempFileName();
            using (FileStream from = new FileStream(encryptedFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (FileStream to = new FileStream(decryptedFilePath, FileMode.Create, FileAccess.Write))
                {
                    bool cancel_copy = false;
                    int secret_key_counter = 0;
                    byte[] key_bytes = getSecretKeys(contentId);

                    var handler = new CopyStreamChunkProcess((buffer, read_count) =>
                    {
                        encryptDecryptContentChunk(buffer, read_count, key_bytes, ref secret_key_counter);
                    });
                    FileUtils.BlockingCopyStream(from, to, null, ref cancel_copy, handler);
                }
            }
            return decryptedFilePath;
        }

        private byte[] getSecretKeys(string contentId)
        {
            // The key depends only on the .DAE file name. The name's hash code and the length 512
            // go to Utilities.GenerateRandomBytes, so storing and reading one id request the key
            // with the same arguments.
            return Utilities.GenerateRandomBytes(getRelatedEncryptedFilenameOfContentId(contentId).GetHashCode(), 512);
        }

        /// <summary>
        /// The plain form wins when both forms exist, and the result is null when neither does.
        /// </summary>
        private string getExistingStorageFilePath(string contentId)
        {
            string unencrypted = getStorageUnencryptedFilePath(contentId);
            string encrypted = getStorageEncryptedFilePath(contentId);
            if (FileUtils.FileExists(unencrypted))
            {
                return unencrypted;
            }

            if (FileUtils.FileExists(encrypted))
            {
                return encrypted;
            }
            return null;
        }
        #endregion Private methods

        #region Path utilities

        /// <summary>
        /// Every read calls EnsureDirectoryExists, so each path lookup recreates the category
        /// folder if it was removed.
        /// </summary>
        private string storageDirectory
        {
            get
            {
                string folderPath = Path.Combine(basePath, this.Category.ToString());
                FileUtils.EnsureDirectoryExists(folderPath);
                return folderPath;
            }
        }
        private string getStorageUnencryptedFilePath(string contentId)
        {
            return Path.Combine(storageDirectory, getRelatedUnencryptedFilenameOfContentId(contentId));
        }

        private string getStorageEncryptedFilePath(string contentId)
        {
            return Path.Combine(storageDirectory, getRelatedEncryptedFilenameOfContentId(contentId));
        }

        #endregion Path utilities

        #region Content id to filename helper methods

        /// <summary>
        /// encrypted file is unencrypted filename with specific extension (to distinguish unencrypted file)
        /// </summary>
        private string getRelatedEncryptedFilenameOfContentId(string contentId)
        {
            return this.getRelatedUnencryptedFilenameOfContentId(contentId) + ENCRYPTED_CONTENT_EXTENSION;
        }

        /// <summary>
        /// All file names come from Utilities.ConvertToValidFileName, so two ids that map to the
        /// same name share one stored file.
        /// </summary>
        private string getRelatedUnencryptedFilenameOfContentId(string contentId)
        {
            return Utilities.ConvertToValidFileName(contentId);
        }

        #endregion
    }
}
