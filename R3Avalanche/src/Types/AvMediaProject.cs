/*
 * Serializable audio/video project holding a duration and two lists of timed tracks. Projects are
 * saved and loaded whole through SerializeUtils. Slice builds a new project by cloning every track
 * with its embedded content and moving each clone's timing so that the slice start becomes time
 * zero. The track lists are exposed directly, so callers add and remove tracks on the live lists.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class AvMediaProject
    {
        private double durationInSeconds;
        private List<AudioMediaTrack> audioTracks = new List<AudioMediaTrack>();
        private List<VideoMediaTrack> videoTracks = new List<VideoMediaTrack>();

        /// <summary>
        /// Constructs a new instance without any tracks 
        /// </summary>
        /// <param name="durationInSeconds">Duration of the project (including rests between tracks), 
        /// can be incensed when adding new tracks later</param>
        public AvMediaProject(double durationInSeconds): this(durationInSeconds, null, null)
        {}

        /// <summary>
        /// Constructs a new instance without any tracks 
        /// </summary>
        public AvMediaProject() : this(0, null, null)
        {}

        /// <summary>
        /// Null lists become empty ones, so AudioTracks and VideoTracks are never null after
        /// construction; this replaces the field initializers' lists.
        /// </summary>
        public AvMediaProject(double durationInSeconds, List<AudioMediaTrack> audioTracks, List<VideoMediaTrack> videoTracks)
        {
            this.durationInSeconds = durationInSeconds;
            this.audioTracks = audioTracks ?? new List<AudioMediaTrack>();
            this.videoTracks = videoTracks ?? new List<VideoMediaTrack>();
        }

        #region Public Properties

        public double DurationInSeconds
        {
            get
            {
                return durationInSeconds;
            }

            set
            {
                durationInSeconds = value;
            }
        }

        public List<AudioMediaTrack> AudioTracks
        {
            get
            {
                return audioTracks;
            }
        }

        public List<VideoMediaTrack> VideoTracks
        {
            get
            {
                return videoTracks;
            }
        }

        #endregion

        #region Public Methods

        public void SaveToFile(string savePath)
        {
            SerializeUtils.ToFile(savePath, this);
        }

        /// <summary>
        /// Forces a garbage collection first, then deserializes; the cast throws if the file holds
        /// some other type.
        /// </summary>
        public static AvMediaProject LoadFromFile(string avalancheMediaProjectFile)
        {
            GC.Collect();
            
            AvMediaProject project = (AvMediaProject)SerializeUtils.FromFile(avalancheMediaProjectFile);
            
            return project;
        }

        /// <summary>
        /// Only MP4 video needs no conversion; every other FileType, audio types included, is
        /// reported as convertable.
        /// </summary>
        public static VideoFileConvertability GetVideoFileConvertability(FileType fileType)
        {
            if (fileType == FileType.MP4Video)
                return VideoFileConvertability.NoConversionNeeded;
            return VideoFileConvertability.Convertable;
        }

        #endregion

        /// <summary>
        /// Every track is kept and retimed, none is dropped or trimmed, and the new project's
        /// duration is just the requested one. parentVirtualStart is zero here, so only the slice
        /// start shifts the tracks.
        /// </summary>
        public AvMediaProject Slice(TimeSpan sliceStartTime, TimeSpan duration)
        {
            double parentVirtualStart = 0;
            double parentInnerStart = sliceStartTime.TotalSeconds;
            List<AudioMediaTrack> audioTracks = new List<AudioMediaTrack>();
            foreach (AudioMediaTrack trackToSplit in AudioTracks)
            {
                AudioMediaTrack clonedWithData = (AudioMediaTrack)trackToSplit.CreateCloneWithContent(trackToSplit.AudioClipSource.AttachedAudio);
                adjustTrackAfterSlicing(clonedWithData, parentVirtualStart, parentInnerStart);
                audioTracks.Add(clonedWithData);
            }

            List<VideoMediaTrack> videoTracks = new List<VideoMediaTrack>();
            foreach (VideoMediaTrack trackToSplit in VideoTracks)
            {
                VideoMediaTrack clonedWithData = (VideoMediaTrack)trackToSplit.CreateCloneWithContent(trackToSplit.EmbeddedVideo);
                adjustTrackAfterSlicing(clonedWithData, parentVirtualStart, parentInnerStart);
                videoTracks.Add(clonedWithData);
            }

            return new AvMediaProject(duration.TotalSeconds, audioTracks, videoTracks);
        }

        private static void adjustTrackAfterSlicing(MediaTrack track, double parentVirtualStart, double parentInnerStart)
        {
            // VirtualStart is where the file's zero second sits on the main timeline. Example:
            // main start 10, inner start 2 gives virtual start 8; slicing at 5 gives main start 3
            // and inner start 0, while slicing at 12 gives -4, so the track starts at 0 and plays
            // from 4 seconds into its file.
            double trackMainTimelineStart = track.VirtualStart - parentVirtualStart - parentInnerStart;
            double innerTimelineStart = 0;
            if (trackMainTimelineStart < 0)
            {
                innerTimelineStart -= trackMainTimelineStart;
                trackMainTimelineStart = 0;
            }
            track.InnerStartAtSeconds = innerTimelineStart;
            track.MainTimelineStartAtSeconds = trackMainTimelineStart;
        }
    }
}
