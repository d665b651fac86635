/*
 * Wraps a media file on disk together with its extension and duration. Serialization stores the
 * file's bytes. Deserialization writes those bytes into a new temp file and points cachedFile at
 * it, so each deserialized copy owns its own temp file. Older streams are also read: a missing
 * extension is derived from a stored fileType, and a missing fileData falls back to a raw
 * fileContent byte array. Dispose deletes the file only when it is a temp file.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types {
    [Serializable]
    public class EmbeddedFile : ISerializable,IDisposable {
        private string extension;

        /// <summary>
        /// The path only makes sense on the local machine, so the file's contents travel through
        /// the fileData property instead.
        /// </summary>
        [NonSerialized]
        private string cachedFile;

        private TimeSpan mediaDuration;

        public EmbeddedFile(string cachedFile, TimeSpan mediaDuration)
            : this(cachedFile, Path.GetExtension(cachedFile), mediaDuration) {}

        public EmbeddedFile(string cachedFile, string extension, TimeSpan mediaDuration) {
            // Both public constructors require the file to exist when they run.
            if (!FileUtils.FileExists(cachedFile)) {
                Devel.DebuggerBreak();
                throw new ArgumentException("cachedFile must exists.");
            }

            // Leading dots are removed, so ".wav" is stored as "wav" and "..mp4" as "mp4".
            this.extension = ensureProperExtension(extension);
            this.mediaDuration = mediaDuration;

            this.cachedFile = cachedFile;
        }
        
        public void Dispose() {
            // Files the object was merely pointed at, such as user-supplied paths, are left alone.
            // Only temp files created through getNewTempFile-style names are removed.
            if (FileUtils.IsTempFile(cachedFile)) {
                FileUtils.FileDelete(cachedFile);
            }
        }

        protected EmbeddedFile(SerializationInfo original_info, StreamingContext context) {
            var info = (Versioning.GetDeserializer(original_info, context, typeof(EmbeddedFile)));

            extension = info.GetString(@"extension", null);
            mediaDuration = info.GetValue<TimeSpan>(@"mediaDuration");
            // Assigning fileData runs its setter. A non-null value is written to a new temp file
            // and becomes cachedFile; a null value leaves cachedFile null for the legacy branch
            // below.
            fileData = info.GetValue<BigArray<byte>>(@"fileData", null);

            if (String.IsNullOrEmpty(extension)) {
                var legacyFileExtension = SimFileUtils.GetExtensionForFileType(info.GetValue<FileType>(@"fileType"));
                extension = ensureProperExtension(legacyFileExtension);
            }

            if (fileData == null) {
                var file_content = info.GetValue<byte[]>(@"fileContent");
                if (file_content == null) {
                    Devel.DebuggerBreak();
                    throw new SerializationException("Failed to deserialize BigArray.");
                }
                // The legacy branch runs after the extension fallback above, so the temp file name
                // already ends in the resolved extension.
                cachedFile = getNewTempFile();
                File.WriteAllBytes(cachedFile, file_content);
                file_content = null;
            }
        }

        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context) {
            var info = (Versioning.GetSerializer(original_info, context, typeof(EmbeddedFile)));

            info.AddValue(@"extension", extension);
            info.AddValue(@"mediaDuration", mediaDuration);
            // Reading fileData loads the whole file into a BigArray, or gives null if the file no
            // longer exists.
            info.AddValue(@"fileData", fileData);
        }

        private static string ensureProperExtension(string extension_text) {
            return extension_text.TrimStart(new[] { '.' });
        }

        private BigArray<byte> fileData {
            // Each read goes back to disk and loads the full file again.
            get { return FileUtils.FileExists(cachedFile) ? FileUtils.ReadAllBytesBig(cachedFile) : null; }
            set
            {
                if (value != null) {
                    cachedFile = getNewTempFile();
                    FileUtils.WriteAllBytesBig(cachedFile, value);
                } else {
                    cachedFile = null;
                }
            }
        }

        private string getNewTempFile() {
            // For example, an extension of "wav" gives the temp name with ".wav" appended.
            return (FileUtils.GetTempFileName() + @"." + extension);
        }

        public FileType FileType {
            get { return SimFileUtils.GetFileTypeFromExtension(extension); }
        }

        public TimeSpan MediaDuration {
            get { return mediaDuration; }
        }

        public static EmbeddedFile LoadFromFile(string filePath, TimeSpan duration) {
            return new EmbeddedFile(filePath, Path.GetExtension(filePath), duration);
        }

        public string CachedFile {
            // Returns null once the file has been moved or deleted, so callers must handle null.
            get { return FileUtils.FileExists(cachedFile) ? cachedFile : null; }
        }

        public EmbeddedAudioClip ConvertToEmbeddedAudioFile() {
            // The stored path is passed on even if the file no longer exists.
            return new EmbeddedAudioClip(cachedFile);
        }
    }
}
