/*
 * Describes one stored content file (id, description, category, timestamp, type, duration, size,
 * MD5 hash and storage location) as a mutable value type with field-by-field equality. The static
 * Null value and IsNull stand for "no file", and UpdateDetailsFromDataFile refreshes the hash and
 * size from a file on disk. Because it is a struct, it is copied on assignment, so the setters and
 * UpdateDetailsFromDataFile change only the copy they are called on.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public struct FileDetailsInfo : IFileDetails
    {
        #region Properties

        private string id;
        private string description;
        private string category;
        private DateTime timestamp;
        private FileType type;
        private double duration;
        private long dataLength;
        private string md5Hash;
        private ContentFileStorageLocation storageLocation;

        /// <summary>
        /// The public constructor leaves StorageLocation null; only the private overload sets it.
        /// </summary>
        public FileDetailsInfo(string id, string description, string category, DateTime timestamp, FileType type, double duration, long dataLength, string md5Hash)
            : this(id, description, category, timestamp, type, duration, dataLength, md5Hash, null)
        {
        }

        private FileDetailsInfo(string id, string description, string category, DateTime timestamp, FileType type, double duration, long dataLength, string md5Hash, ContentFileStorageLocation storageLocation)
        {
            this.id = id;
            this.description = description;
            this.category = category;
            this.timestamp = timestamp;
            this.type = type;
            this.duration = duration;
            this.dataLength = dataLength;
            this.md5Hash = md5Hash;
            this.storageLocation = storageLocation;
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        public FileType Type
        {
            get { return type; }
            set { type = value; }
        }

        public double Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public long DataLength
        {
            get { return dataLength; }
            set { dataLength = value; }
        }

        public string MD5Hash
        {
            get { return md5Hash; }
            set { md5Hash = value; }
        }

        public ContentFileStorageLocation StorageLocation
        {
            get { return storageLocation; }
            set { storageLocation = value; }
        }
        /// <summary>
        /// True when id is null and type is FileType.Unknown, whatever the other fields hold; Null
        /// meets this.
        /// </summary>
        public bool IsNull
        {
            get
            {
                return id == null && type == FileType.Unknown;
            }

        }

        #endregion
        /// <summary>
        /// Convenience form that stamps the current UTC time and uses duration 0, DataLength -1 and
        /// no hash.
        /// </summary>
        public FileDetailsInfo(string id, string description, string category, FileType fileType)
            : this(id, description, category, DateTime.UtcNow, fileType, 0, -1, null)
        {
        }
        /// <summary>
        /// Sentinel with all reference fields null, type Unknown and -1 for duration and length. An
        /// instance that is IsNull can still be != Null, because == also compares the timestamp and
        /// other fields.
        /// </summary>
        public static FileDetailsInfo Null = new FileDetailsInfo(null, null, null, DateTime.MinValue, FileType.Unknown, -1.0, -1L, null);

        /// <summary>
        /// Matches filterText against Description and Category only, using the rule in
        /// Utilities.PassesFilter.
        /// </summary>
        public bool PassesFilter(string filterText)
        {
            return Utilities.PassesFilter(filterText, Description, Category);
        }

        #region equality and comparison

        /// <summary>
        /// Compares all nine fields, with duration compared by exact double equality, so two
        /// descriptions of the same file with different timestamps are unequal.
        /// </summary>
        public bool Equals(FileDetailsInfo obj)
        {
            return Equals(obj.id, id) && Equals(obj.description, description) && Equals(obj.category, category) && obj.timestamp.Equals(timestamp) && Equals(obj.type, type) && obj.duration == duration && obj.dataLength == dataLength && Equals(obj.md5Hash, md5Hash) && Equals(obj.storageLocation, storageLocation);
        }

        public override bool Equals(object obj)
        {
            // Only a boxed FileDetailsInfo can be equal; null or any other type gives false.
            if (obj == null || obj.GetType() != typeof(FileDetailsInfo)) return false;

            return Equals((FileDetailsInfo)obj);
        }

        public override int GetHashCode()
        {
            // Folds the same nine fields as Equals with multiplier 397, counting null references
            // as 0; unchecked lets the products wrap instead of throwing.
            unchecked
            {
                int result = (id != null ? id.GetHashCode() : 0);
                result = (result * 397) ^ (description != null ? description.GetHashCode() : 0);
                result = (result * 397) ^ (category != null ? category.GetHashCode() : 0);
                result = (result * 397) ^ timestamp.GetHashCode();
                result = (result * 397) ^ type.GetHashCode();
                result = (result * 397) ^ duration.GetHashCode();
                result = (result * 397) ^ dataLength.GetHashCode();
                result = (result * 397) ^ (md5Hash != null ? md5Hash.GetHashCode() : 0);
                result = (result * 397) ^ (storageLocation != null ? storageLocation.GetHashCode() : 0);
                return result;
            }
        }

        public static bool operator ==(FileDetailsInfo left, FileDetailsInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(FileDetailsInfo left, FileDetailsInfo right)
        {
            return !left.Equals(right);
        }

        #endregion

        /// <summary>
        /// For an existing file, the hash and byte length are read from it. For a missing file, the
        /// hash becomes null and the length 0, not the -1 the short constructor uses.
        /// </summary>
        public void UpdateDetailsFromDataFile(string dataFile)
        {
            //Prep details about the file contents.
            if (FileUtils.FileExists(dataFile))
            {
                MD5Hash = FileUtils.CalculateMD5Hash(dataFile);
                DataLength = new System.IO.FileInfo(dataFile).Length;
            }
            else
            {
                MD5Hash = null;
                DataLength = 0;
            }
        }
    }
}
