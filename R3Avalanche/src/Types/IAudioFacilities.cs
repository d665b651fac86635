/*
 * Audio facilities made of a recording device and separate phone and radio playback devices, each
 * started and stopped individually. It adds a global pause and resume, and accepts incoming
 * network samples.
 */
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    public interface IAudioFacilities
    {
        IRecordingDevice RecordingDevice { get; }

        void PauseAll();
        void ResumeAll();

        void StartPhonePlaybackDevice();
        void StartRadioPlaybackDevice();

        void StopPhonePlaybackDevice();
        void StopRadioPlaybackDevice();

        void AddSamples(ClientNetworkData data);
    }
}
