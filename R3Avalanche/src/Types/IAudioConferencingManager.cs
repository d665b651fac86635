/*
 * Extends the conferencing contract with audio switches for enabling, muting and silencing. It
 * also starts and stops recording per file path and exposes the recording device.
 */
namespace R3.Avalanche.Types
{
    public interface IAudioConferencingManager : IConferencingManager
    {
        bool AudioEnabled { get; set; }
        
        void StartAudioRecording(string recordingFile);
        void StopAudioRecording(string recordingFile);
        void StopAllAudioRecording();

        bool MuteAudio { get; set; }
        bool SilentAudio { get; set; }

        IRecordingDevice AudioRecordingDevice { get; }
    }
}
