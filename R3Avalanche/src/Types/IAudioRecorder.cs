/*
 * The delegate passes the recorder itself together with its new PlayerState. The recorder writes
 * to a target file, optionally with a target duration, can pause and resume, and is disposable.
 */
using System;

namespace R3.Avalanche.Types
{
    public delegate void OnStateChangedEventHandler(IAudioRecorder filter, PlayerState filterState);

    public interface IAudioRecorder : IDisposable
    {
        event Action OnRecordingStopped;
        event OnStateChangedEventHandler OnFilterStateChanged;


        bool IsRecording { get; }

        PlayerState State { get; }

        void StartRecording(String targetFile);
        void StartRecording(String targetFile, double targetRecordingDuration);
        void StopRecording();

        void PauseRecording();
        void ResumeRecording();
    }
}
