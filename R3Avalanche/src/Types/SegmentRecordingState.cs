/*
 * Segment recording state: idle, recording, or playing back.
 */
namespace R3.Avalanche.Types
{
    public enum SegmentRecordingState
    {
        Idle,

        Recording,

        Playing
    }
}
