/*
 * Holds a storage location kind and a directory path kept with forward slashes and no trailing
 * slash. Every construction, including those in the helper methods, passes the path through
 * sanitizePath.
 */
using System;
using System.IO;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class FileStorageRecord
    {
        public FileStorageRecordLocation Location { get; private set; }
        public string DirPath { get; private set; }

        public FileStorageRecord(FileStorageRecordLocation location, string dirPath)
        {
            this.Location = location;
            this.DirPath = sanitizePath(dirPath);

        }
        
        public FileStorageRecord GetParentDirectory()
        {
            const char delimiter = '/';
            string dirPath = sanitizePath(this.DirPath);
            // Example: "a/b/c" gives lastIndex 3 and the parent "a/b/", which the constructor
            // trims to "a/b". A path with no '/' throws.
            var lastIndex = dirPath.LastIndexOf(delimiter.ToString(), StringComparison.InvariantCulture);
            if (lastIndex == -1)
            {
                throw new ArgumentException(string.Format("This is top directory."));
            }
            else
            {
                string parentPath = dirPath.Substring(0,lastIndex + 1 );
                return new FileStorageRecord(this.Location,parentPath);
            }
        }

        public FileStorageRecord GetSubRecord(string recordName)
        {
            if (string.IsNullOrEmpty(recordName))
            {
                return SerializeUtils.Clone<FileStorageRecord>(this);
            }
            // Path.Combine may insert the platform separator, and the constructor turns it back
            // into '/'.
            var subPath = Path.Combine(DirPath, recordName);
            return new FileStorageRecord(this.Location, subPath);
        }


        private static string sanitizePath(string dirPath)
        {
            // Example: dir\sub\ becomes "dir/sub".
            return dirPath.Replace('\\', '/').TrimEnd(new[] {'/'});
        }

        public FileStorageRecord AdjustServerOwner(string serverOwnerName)
        {
            if (string.IsNullOrEmpty(serverOwnerName))
            {
                return this;
            }
            // Only S3 records get the owner prefix. Example: owner "o1" and DirPath "/x/y" give
            // "o1/x/y/", which is stored as "o1/x/y". Other locations, and an empty owner, return
            // this same instance.
            if (Location == FileStorageRecordLocation.AmazonS3)
            {
                string newSetupPath = String.Format("{0}/{1}/", serverOwnerName, DirPath.Trim(new [] { '/' }));
                return new FileStorageRecord(FileStorageRecordLocation.AmazonS3, newSetupPath);
            }
            return this;
        }

    }

}
