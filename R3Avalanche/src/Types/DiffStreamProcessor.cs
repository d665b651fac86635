/*
 * Reads a binary diff stream file frame by frame and passes each DiffStreamFrame (a time, a
 * ChangedBy string and the full new state) to an IDiffStreamFrameProcessor. Progress is reported
 * against a total estimated from the file's size.
 */
using System;
using System.IO;
using ObjectSynchronization;

namespace R3.Avalanche.Types
{
    public class DiffStreamFrame<T>
    {
        public DiffStreamFrame(TimeSpan time, string changedBy, T newState)
        {
            Time = time;
            ChangedBy = changedBy;
            NewState = newState;
        }

        public TimeSpan Time { get; set; }
        public string ChangedBy { get; set; }
        public T NewState { get; set; }
    }

    public class DiffStreamProcessor<T> where T : ObjectSynchronization.IDiffValueType
    {
        public void ProcessStream(string file, IDiffStreamFrameProcessor<T> processor, ProgressHandler progressCallback = null)
        {
            // Estimates one frame per 1000 bytes of file. For example, a 20,000-byte file gives
            // 20, which only sets a floor for the reported total.
            var estimatedFrameCount = (int)(new FileInfo(file)).Length / 1000;

            using (var diffStream = new BinaryDiffStreamReader<T>())
            {
                int frameIndex = 0;
                diffStream.Open(file);
                // Loops until ReadNextState returns null, which ends the stream; frames reach the
                // processor in file order.
                while (true)
                {
                    var nextFrame = diffStream.ReadNextState();
                    if (nextFrame == null) break;
                    processor.ProcessFrame(nextFrame);
                    ++frameIndex;
                    // Reports progress every 50th frame, with the total set to the larger of the
                    // estimate and the frames read. With an estimate of 20, the call at frame 50
                    // reports (50, 50). No call is made after the last frame.
                    if (progressCallback != null && frameIndex % 50 == 0)
                    {
                        progressCallback(frameIndex, Math.Max(estimatedFrameCount, frameIndex));
                    }
                }
            }
        }
    }
}
