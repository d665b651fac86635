/*
 * Checks that LocalTransferProvider.UploadFile uploads a file that another handle holds open for
 * writing. The nested ITransferCapability reports standalone mode and records the text it is
 * handed through LocalOnly_UploadToStorage. Every other transfer member throws
 * NotSupportedException, so a call to any of them fails the upload.
 */
using System;
using System.IO;
using R3.Avalanche.Client;
using R3.Avalanche.Types;
using Xunit;

namespace R3Avalanche.Tests.Client
{
    public class LocalTransferProviderTests
    {
        private class StandaloneStorage : ITransferCapability
        {
            public string UploadedText;

            public bool IsStandalone { get { return true; } }
            public string ServerAddress { get { return null; } }
            public int TransferPort { get { return 0; } }
            public byte[] ServerSecurityKey { get { return null; } }
            public FileStorageRecordLocation DefaultClientUploadLocation { get { return default(FileStorageRecordLocation); } }

            /// <summary>
            /// Reads the handed file and then deletes it, so the path it gets is treated as
            /// consumable.
            /// </summary>
            public void LocalOnly_UploadToStorage(ContentFileStorageLocation storageLocation, string consumableUploadLocalFile)
            {
                UploadedText = File.ReadAllText(consumableUploadLocalFile);
                File.Delete(consumableUploadLocalFile);
            }

            public string LocalOnly_DownloadFromStorage(ContentFileStorageLocation storageLocation) { throw new NotSupportedException(); }
            public string Remote_UploadToStorage(ContentFileStorageLocation storageLocation) { throw new NotSupportedException(); }
            public string Remote_DownloadFromStorage(ContentFileStorageLocation storageLocation) { throw new NotSupportedException(); }
            public TransferClient CreateTransferClient() { throw new NotSupportedException(); }
        }

        [Fact]
        public void AFileThatAnotherProgramHoldsOpenForWritingIsUploaded()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            // The text is written and the writer is closed before the holding stream opens, so the
            // expected content is fixed.
            File.WriteAllText(file, "Debrief notes");
            var storage = new StandaloneStorage();
            try
            {
                // FileShare.Read lets others read the file but not write to it or delete it while
                // this handle is open; the whole upload runs inside this block.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                {
                    // StartAndWait blocks until the transfer ends, so UploadedText is already set
                    // when the assertion runs.
                    new LocalTransferProvider().UploadFile(storage, null, null, file).StartAndWait();
                }
                Assert.Equal("Debrief notes", storage.UploadedText);
            }
            finally
            {
                // Runs after the holding stream has closed, so the original file can be removed.
                File.Delete(file);
            }
        }
    }
}
