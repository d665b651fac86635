/*
 * Holds an ordered list of slides plus one optional audio track with its file type, and raises
 * OnSlideShowChanged after each list edit made through its own methods. Persistence goes through a
 * versioned serializer that writes the slides as a count followed by one indexed key per slide.
 * The deserializing constructor reads those keys back in the same order. Clone copies each slide,
 * and the preview and silent variants start from a copy or trim the current instance. Readers
 * index straight into the list, so callers must respect its bounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class SlideShow : ISerializable
    {
        #region Constants

        public const int FADE_IN_DURATION_IN_MSEC = 1000;
        public const int FADE_OUT_DURATION_IN_MSEC = 1000;
        public const int CROSSFADE_DURATION_IN_MSEC = 1000;

        #endregion

        #region Constructor
        public SlideShow()
        {
            this.slides = new List<Slide>();
        }


        /// <summary>
        /// Keys must match those written in GetObjectData; a missing audio type defaults to
        /// MP3Audio, and a missing count gives an empty show.
        /// </summary>
        protected SlideShow(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SlideShow));

            // Load saved values
            this.audioFile = (byte[])info.GetValue("SlideShow_audioFile", typeof(byte[]));
            this.audioFileType = (FileType)info.GetInt32("SlideShow_audioFileType", (int)FileType.MP3Audio);
            this.slides = new List<Slide>();
            int slidesCount = info.GetInt32("SlideShow_slides_Count", 0);
            for (int i = 0; i < slidesCount; i++)
            {
                Slide s = (Slide)info.GetValue(string.Format("SlideShow_slides_slide{0}", i), typeof(Slide), null);
                // A null slide is dropped, so later slides move down one index compared with the
                // saved numbering.
                if (s != null) slides.Add(s);
            }
        }

        /// <summary>
        /// Each slide gets its own key, e.g. three slides write slide0, slide1 and slide2 after a
        /// count of 3.
        /// </summary>
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SlideShow));

            info.AddValue("SlideShow_audioFile", this.audioFile);
            info.AddValue("SlideShow_audioFileType", (int)this.audioFileType);
            info.AddValue("SlideShow_slides_Count", this.slides.Count);
            for (int i = 0; i < this.slides.Count; i++)
            {
                info.AddValue(String.Format("SlideShow_slides_slide{0}", i), this.slides[i]);
            }
        }
        #endregion

        /// <summary>
        /// Raised with null event args; handlers must not rely on the second argument.
        /// </summary>
        public event EventHandler OnSlideShowChanged;


        public byte[] AudioFile
        {
            get { return audioFile; }
            set { audioFile = value; }
        }

        public FileType AudioFileType
        {
            get { return audioFileType; }
            set { audioFileType = value; }
        }


        #region Traversal methods
        public int SlideCount
        {
            get { return slides.Count; }
        }

        /// <summary>
        /// ToArray returns a new array, so changing it leaves the list's order alone, though the
        /// slide objects themselves are shared.
        /// </summary>
        public Slide[] Slides
        {
            get { return slides.ToArray(); }
        }

        /// <summary>
        /// Throws on an empty show, like FirstSlide and GetSlide with a bad index.
        /// </summary>
        public Slide LastSlide
        {
            get { return this.slides[this.slides.Count - 1]; }
        }

        public Slide FirstSlide
        {
            get { return this.slides[0]; }
        }

        public Slide GetSlide(int index)
        {
            return this.slides[index];
        }
        #endregion

        #region Manipulation methods
        public void AddSlide(Slide slide)
        {
            this.slides.Add(slide);
            this.fireSlideShowChanged();
        }

        public void InsertSlide(Slide slide, int index)
        {
            this.slides.Insert(index, slide);
            this.fireSlideShowChanged();
        }

        public void RemoveSlide(int index)
        {
            this.slides.RemoveAt(index);
            this.fireSlideShowChanged();
        }

        public void RemoveSlide(Slide slide)
        {
            this.slides.Remove(slide);
            this.fireSlideShowChanged();
        }

        /// <summary>
        /// Walks backwards so that RemoveAt never shifts a slide that is still to be checked; the
        /// event fires even when the argument is null.
        /// </summary>
        public void RemoveSlides(IList<Slide> slidesToRemove)
        {
            if (slidesToRemove != null)
            {
                for (int i = this.slides.Count - 1; i >= 0; i--)
                {
                    if (slidesToRemove.Contains(this.slides[i]))
                    {
                        this.slides.RemoveAt(i);
                    }
                }
            }

            this.fireSlideShowChanged();
        }

        /// <summary>
        /// Sorts the caller's list in place. If the highest index is already the last slide, the
        /// whole group stays put. Going from the highest index down keeps the lower slides where
        /// they were. Example: A,B,C,D with [1,2] moves C to 3 (A,B,D,C), then B to 2, giving
        /// A,D,B,C.
        /// </summary>
        public void MoveSlidesForward(List<int> slideIndicesToMove)
        {
            if (slideIndicesToMove == null || slideIndicesToMove.Count == 0)
                return;

            slideIndicesToMove.Sort();
            // The early return skips the event, so listeners hear nothing when no move happens.
            if (slideIndicesToMove[slideIndicesToMove.Count - 1] == this.slides.Count - 1)
                return;

            for (int i = slideIndicesToMove.Count - 1; i >= 0; i--)
            {
                int previousIndex = slideIndicesToMove[i];
                // Indices that MathUtils.IsInRange rejects against 0 and Count-1 are skipped
                // rather than thrown on.
                if (MathUtils.IsInRange(previousIndex, 0, this.slides.Count - 1))
                {
                    int newIndex = previousIndex + 1;
                    Slide sameSlide = this.slides[previousIndex];
                    this.slides.RemoveAt(previousIndex);
                    this.slides.Insert(newIndex, sameSlide);
                }
            }

            this.fireSlideShowChanged();
        }

        /// <summary>
        /// Mirror of MoveSlidesForward: it sorts ascending, keeps the group still if slide 0 is in
        /// it, and moves from the lowest index up. Example: A,B,C,D with [1,2] gives B,A,C,D and
        /// then B,C,A,D.
        /// </summary>
        public void MoveSlidesBackward(List<int> slideIndicesToMove)
        {
            if (slideIndicesToMove == null || slideIndicesToMove.Count == 0)
                return;

            slideIndicesToMove.Sort();
            if (slideIndicesToMove[0] == 0)
                return;

            for (int i = 0; i < slideIndicesToMove.Count; i++)
            {
                int previousIndex = slideIndicesToMove[i];
                if (MathUtils.IsInRange(previousIndex, 0, this.slides.Count - 1))
                {
                    int newIndex = previousIndex - 1;
                    Slide sameSlide = this.slides[previousIndex];
                    this.slides.RemoveAt(previousIndex);
                    this.slides.Insert(newIndex, sameSlide);
                }
            }

            this.fireSlideShowChanged();
        }

        /// <summary>
        /// Lets outside code raise the change event after editing a slide's content, which the list
        /// methods cannot see.
        /// </summary>
        public void NotifySlidesChanged()
        {
            if (this.OnSlideShowChanged != null)
                this.OnSlideShowChanged(this, null);
        }
        #endregion

        /// <summary>
        /// Any read or deserialization failure is logged and turned into a null result, so callers
        /// must check for null.
        /// </summary>
        public static SlideShow LoadFromFile(string fileName)
        {
            try
            {
                return SerializeUtils<SlideShow>.FromByteArray(File.ReadAllBytes(fileName));
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
            }

            return null;
        }
        /// <summary>
        /// Keeps only the first slide with a very long duration and drops the audio; it changes
        /// this instance and raises no event.
        /// </summary>
        public void ConvertToPreviewOnlyVersion()
        {
            if (this.slides.Count > 1)
                this.slides.RemoveRange(1, this.slides.Count - 1);
            if (this.slides.Count >= 1)
                this.slides[0].Duration = 1000000.0;
            this.audioFile = null;
        }

        /// <summary>
        /// Works on a clone and takes a total of 1 off the leading slides' durations, never leaving
        /// a slide below 1. Example: durations 1.5 and 3 become 1 (0.5 taken, 0.5 left) and then
        /// 2.5, after which the loop stops.
        /// </summary>
        public SlideShow CreateSilentVersionToWatchWhileRecordingAudio()
        {
            SlideShow retVal = Clone();
            if (retVal.slides != null && retVal.slides.Count >= 1)
            {
                double remainingFadeOutDuration = 1;
                for (int i = 0; i < retVal.slides.Count; i++)
                {
                    double newDuration =
                        Math.Max(1, retVal.slides[i].Duration - Math.Min(remainingFadeOutDuration, 1));
                    // This is the amount actually removed from this slide, which can be less than
                    // requested when the floor of 1 applies.
                    double fadeOutIncludedInDuration = retVal.slides[i].Duration - newDuration;

                    retVal.slides[i].Duration = newDuration;
                    remainingFadeOutDuration -= fadeOutIncludedInDuration;
                    if (remainingFadeOutDuration <= 0) 
                        break;
                }
            }

            // The silent copy has no audio, and its type is set to WMAAudio.
            retVal.AudioFile = null;
            retVal.AudioFileType = FileType.WMAAudio;

            return retVal;
        }

        /// <summary>
        /// Slides are copied with Slide.Clone, but the audio byte array is the same instance. Event
        /// subscribers are not carried over to the copy.
        /// </summary>
        public SlideShow Clone()
        {
            var retVal = new SlideShow();
            retVal.slides = new List<Slide>();
            if (this.slides != null)
            {
                foreach (Slide slide in this.slides)
                {
                    retVal.slides.Add(slide.Clone());
                }
            }

            retVal.audioFile = this.audioFile;
            retVal.audioFileType = this.audioFileType;

            return retVal;
        }

        #region private members
        /// <summary>
        /// Same body as NotifySlidesChanged; the list-editing methods use it.
        /// </summary>
        private void fireSlideShowChanged()
        {
            if (this.OnSlideShowChanged != null)
                this.OnSlideShowChanged(this, null);
        }
        #endregion

        #region private members
        /// <summary>
        /// Never null after either constructor, which lets the readers and editors skip a null
        /// check.
        /// </summary>
        private List<Slide> slides;
        private byte[] audioFile;
        private FileType audioFileType;

        public const string SLIDE_SHOW_AUDIO_ID = "slideshow_audio";
        #endregion
    }
}
