/*
 * Builds, stores and validates an on-disk cache of an AvMediaProject. The cache records the
 * project file's write time and size. For each track it keeps a content-free clone and moves that
 * track's media file into the cache directory. The whole cache is then saved with binary
 * serialization. LoadFromFile returns a cache only when the project file is unchanged and every
 * moved media file still exists; in every other case it returns null. CreateObject rebuilds the
 * project by pairing each stored track clone with a fresh EmbeddedFile made from the cached file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types {
    [Serializable]
    public class AvMediaProjectCache {
        public const string CACHE_EXTENSION = @".avmediacache";

        public static AvMediaProjectCache CreateCache(string cacheDirectory, string projectFile) {
            // Loads the project, then the constructor reads the same file's write time and size as
            // the baseline for IsCacheValid.
            return new AvMediaProjectCache(cacheDirectory, projectFile, AvMediaProject.LoadFromFile(projectFile));
        }

        private DateTime projectLastWriteTime;
        private long projectFileSize;
        private double durationInSeconds;
        private List<MediaTrackCache> audioTracks = new List<MediaTrackCache>();
        private List<MediaTrackCache> videoTracks = new List<MediaTrackCache>();

        private AvMediaProjectCache(string cacheDirectory, string projectFile, AvMediaProject loadedAvMediaProject) {
            var projectFileInfo = new FileInfo(projectFile);
            projectLastWriteTime = projectFileInfo.LastWriteTime;
            projectFileSize = projectFileInfo.Length;

            durationInSeconds = loadedAvMediaProject.DurationInSeconds;
            // Building each MediaTrackCache moves that track's media file into cacheDirectory.
            // Afterwards, the loaded project's EmbeddedFile.CachedFile returns null because its
            // old path no longer exists.
            audioTracks = StructureUtils.ConvertAll(loadedAvMediaProject.AudioTracks, audio_track => new MediaTrackCache(cacheDirectory, audio_track));
            videoTracks = StructureUtils.ConvertAll(loadedAvMediaProject.VideoTracks, video_track => new MediaTrackCache(cacheDirectory, video_track));
        }

        public AvMediaProject CreateObject() {
            // Each cast assumes that a cached track rebuilds to the same track type it was created
            // from.
            List<AudioMediaTrack> avAudioTracks = StructureUtils.ConvertAll(audioTracks, audio_track_cache => (AudioMediaTrack)audio_track_cache.CreateObject());
            var avVideoTracks = StructureUtils.ConvertAll(videoTracks, video_track_cache => (VideoMediaTrack)video_track_cache.CreateObject());
            return new AvMediaProject(durationInSeconds, avAudioTracks, avVideoTracks);
        }

        public bool IsCacheValid(string originalProjectFile) {
            try {
                // If the project file is missing, reading Length throws FileNotFoundException. The
                // catch below then logs it and the method returns false.
                var projectFileInfo = new FileInfo(originalProjectFile);
                // This is an exact comparison, so touching the file without changing its contents
                // still invalidates the cache.
                if (projectLastWriteTime != projectFileInfo.LastWriteTime) {return false;}
                if (projectFileSize != projectFileInfo.Length) {return false;}

                // A track's media file that was deleted from the cache directory makes the whole
                // cache invalid.
                foreach (var mediaTrackCache in audioTracks) {
                    if (!mediaTrackCache.IsValid) {return false;}
                }
                foreach (var mediaTrackCache in videoTracks) {
                    if (!mediaTrackCache.IsValid) { return false; }
                }
                return true;
            } catch(Exception e) {
                Devel.CriticalWriteException(e);
            }
            return false;
        }

        public void SaveToFile(string destinationFile) {
            // Any old file is deleted first, so the serializer always writes a fresh file.
            FileUtils.FileDelete(destinationFile);
            SerializeUtils.ToFile(destinationFile, this);
        }

        public static AvMediaProjectCache LoadFromFile(string avmediaCacheFile, string avMediaProjectFile) {
            try {
                // A missing cache file, a deserialization failure or a stale cache all lead to
                // null, which tells the caller to rebuild.
                if (FileUtils.FileExists(avmediaCacheFile)) {
                    var mediaProjectCache = (AvMediaProjectCache)SerializeUtils.FromFile(avmediaCacheFile);
                    if (mediaProjectCache.IsCacheValid(avMediaProjectFile)) {
                        return mediaProjectCache;
                    }
                }
            } catch (Exception e) {
                Devel.CriticalWriteException(e);
            }
            return null;
        }
    }

    [Serializable]
    public class MediaTrackCache {
        /// <summary>
        /// A clone of the track made with null content, so it keeps the timing settings but no
        /// media file.
        /// </summary>
        private MediaTrack cachedMediaTrack;
        private double mediaDurationInSeconds;
        private string cacheFile;

        public MediaTrackCache(string cacheDirectory, MediaTrack reference) {
            if (reference == null) {
                throw new ArgumentException("Reference can't be empty");
            }

            mediaDurationInSeconds = reference.MediaDurationInSeconds;
            cachedMediaTrack = reference.CreateCloneWithContent(null);

            var audioTrack = reference as AudioMediaTrack;
            var videoTrack = reference as VideoMediaTrack;
            // Video is checked before audio. Audio that comes from a resource moves nothing and
            // leaves cacheFile null. Any other track type throws NotImplementedException.
            if (videoTrack != null) {
                var video = videoTrack.EmbeddedVideo.CachedFile;
                var newFilePath = Path.Combine(cacheDirectory, Path.GetFileName(video));
                // File.Move throws IOException if a file with that name is already in the cache
                // directory, for example when two tracks' media share a file name. The exception
                // leaves the constructor.
                File.Move(video, newFilePath);
                cacheFile = newFilePath;
            }
            else if (audioTrack != null) {
                if (audioTrack.AudioClipSource.ClipSourceType == AudioClipSourceType.AttachedAudio) {
                    var audio = audioTrack.AudioClipSource.AttachedAudio.CachedFile;
                    var newFilePath = Path.Combine(cacheDirectory, Path.GetFileName(audio));
                    File.Move(audio, newFilePath);
                    cacheFile = newFilePath;
                }
            }
            else {
                throw new NotImplementedException(string.Format("Unhandled media track with type {0}", reference.GetType()));
            }

        }

        public bool IsValid {
            // A null or empty cacheFile means there is no file to check, as for resource audio, so
            // the track counts as valid.
            get { return string.IsNullOrEmpty(cacheFile) || FileUtils.FileExists(cacheFile); }
        }

        public MediaTrack CreateObject() {
            EmbeddedFile embedFile = null;
            if (!string.IsNullOrEmpty(cacheFile)) {
                // The duration is rebuilt from the seconds captured at construction. The
                // EmbeddedFile constructor throws if the file has disappeared, so check IsValid
                // first.
                embedFile = new EmbeddedFile(cacheFile, TimeSpan.FromSeconds(mediaDurationInSeconds));
            }
            return cachedMediaTrack.CreateCloneWithContent(embedFile);
        }
    }
}
