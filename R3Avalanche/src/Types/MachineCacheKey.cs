/*
 * Identifies a cached copy of a file by its name, a checksum and its length, and can be stored
 * with protobuf-net or .NET serialization. Two keys are equal when all three fields match and both
 * have exactly the same runtime type. GenerateCacheKeyFromFile builds the checksum from the file's
 * timestamps, not its contents.
 */
using System;
using System.IO;
using ProtoBuf;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [ProtoContract]
    [Serializable]
    public class MachineCacheKey
    {
        [ProtoMember(1)]
        public string Filename { get; set; }

        [ProtoMember(2)]
        public string Checksum { get; set; }

        [ProtoMember(3)]
        public long Length { get; set; }

        /// <summary>
        /// Parameterless constructor for serializers that create an empty instance before filling
        /// the members.
        /// </summary>
        protected MachineCacheKey() { }

        public MachineCacheKey(string filename, string checksum, long length = 0)
        {
            Filename = filename;
            Checksum = checksum;
            Length = length;
        }

        #region Overrides
        protected bool Equals(MachineCacheKey other)
        {
            return string.Equals(Filename, other.Filename) && string.Equals(Checksum, other.Checksum) && Length == other.Length;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type comparison means a subclass instance never equals a base MachineCacheKey
            // with the same fields.
            if (obj.GetType() != GetType()) return false;
            return Equals((MachineCacheKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (Filename != null ? Filename.GetHashCode() : 0);
                // Null strings add 0; with both strings null and Length 5, the result is (0 * 397)
                // ^ 5, which is 5.
                hashCode = (hashCode * 397) ^ (Checksum != null ? Checksum.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Length.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("Filename: {0}, Checksum: {1}, Length: {2}", Filename, Checksum, Length);
        }
        #endregion

        public static MachineCacheKey GenerateCacheKeyFromFile(string file)
        {
            if (FileUtils.FileExists(file))
            {
                FileInfo fi = new FileInfo(file);
                // The timestamps are formatted with the current culture, so the same file can give
                // a different checksum under another culture setting; a missing file gives null.
                string checksum = FileUtils
                                       .CalculateMD5HashFromText(
                                                                 string.Format("{0} {1}",
                                                                                 fi.CreationTimeUtc.ToString(),
                                                                                 fi.LastWriteTimeUtc.ToString()))
                                       .Replace("-", "");

                return new MachineCacheKey(fi.Name, checksum, fi.Length);
            }

            return null;
        }
    }
}
