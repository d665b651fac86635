/*
 * Declares a controller for choosing an audio conference variety. A caller selects a variety, and
 * the conferencing code reports back through the Notify methods: establish success, failure or
 * reattempt, and shutdown success or failure. The controller exposes its establish state, a status
 * message and readiness flags, and signals state changes through OnSelectorStateChanged.
 */
using System;

namespace R3.Avalanche.Types
{
    public interface IConferencingSelectionController
    {
        event EventHandler OnSelectorStateChanged;

        object SyncLock { get; }
        AudioConferenceVariety AudioConferenceVariety { get; }
        AudioConferenceEstablishState AudioConferenceEstablishState { get; }
        bool IsFacilitator { get; }
        bool IsSkypeSupportEnabled { get; }
        string StatusMessage { get; }
        bool IsSafeToSelectNewVariety { get; }
        bool IsReadyToStartExercise { get; }

        void Dispose();
        void SetAudioConferencingVariety(AudioConferenceVariety variety);
        void NotifyAudioConferenceEstablishSuccess(AudioConferenceVariety variety);
        void NotifyAudioConferenceEstablishFail(AudioConferenceVariety variety);
        void NotifyAudioConferenceEstablishReattempt(AudioConferenceVariety variety);
        void NotifyAudioConferenceShutdownSuccess(AudioConferenceVariety variety);
        void NotifyAudioConferenceShutdownFail(AudioConferenceVariety variety);
        void Start();
    }
}
