/*
 * Turns a recorded whiteboard diff stream into a list of Modify submissions.
 * LoadFromWhiteboardFeed builds a converter and runs DiffStreamProcessor over the file, which
 * calls ProcessFrame once per frame in file order. ProcessFrame compares each whiteboard in the
 * frame with the same key in the previous frame's pool and records a submission for each one that
 * differs. The converter therefore carries state across frames and serves a single file.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public class WhiteboardSubmissionDiffStreamConverter : IDiffStreamFrameProcessor<WhiteboardPool>
    {
        /// <summary>
        /// Starts as an empty pool, so first-frame whiteboards are compared with whatever
        /// GetWhiteboard yields on an empty pool.
        /// </summary>
        private WhiteboardPool lastKnownWhiteboardPoolState;
        private List<WhiteboardSubmission> generatedSubmissions;
        private readonly DiffStreamProcessor<WhiteboardPool> processor;
        private readonly TimeSpan timeOffset;


        public static IEnumerable<WhiteboardSubmission> LoadFromWhiteboardFeed(TimeSpan recordingStartTime, string wbFeedFileName, ProgressHandler progressCallback = null)
        {
            var converter = new WhiteboardSubmissionDiffStreamConverter(recordingStartTime);
            converter.ProcessFile(wbFeedFileName, progressCallback);
            return converter.GeneratedSubmissions;
        }

        internal WhiteboardSubmissionDiffStreamConverter(TimeSpan timeOffset)
        {
            processor = new DiffStreamProcessor<WhiteboardPool>();
            generatedSubmissions = new List<WhiteboardSubmission>();
            lastKnownWhiteboardPoolState = new WhiteboardPool();
            this.timeOffset = timeOffset;
        }

        internal void ProcessFile(string fileName, ProgressHandler progressCallback = null)
        {
            processor.ProcessStream(fileName, this, progressCallback);
        }

        internal List<WhiteboardSubmission> GeneratedSubmissions
        {
            get { return generatedSubmissions; }
        }

        public void ProcessFrame(DiffStreamFrame<WhiteboardPool> frame)
        {
            var whiteboardPool = frame.NewState;
            foreach (var whiteboardState in whiteboardPool.AllWhiteboards)
            {
                var key = whiteboardState.WhiteboardKey;
                // Only whiteboards present in the current frame are checked, so one that
                // disappears produces no submission.
                if (!Equals(lastKnownWhiteboardPoolState.GetWhiteboard(key), whiteboardState))
                {
                    // Submission time is the stream time shifted by the recording start: a frame
                    // at 00:02:00 with an offset of 00:10:00 gives 00:12:00.
                    generatedSubmissions.Add(new WhiteboardSubmission(key.OwnerLogin, frame.Time + timeOffset, WhiteboardAction.Modify, key, whiteboardState, null));
                }
            }

            // Keeps the frame's own pool object as the baseline for the next frame.
            lastKnownWhiteboardPoolState = whiteboardPool;
        }
    }
}
