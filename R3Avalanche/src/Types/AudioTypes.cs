using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Where the audio of a clip comes from
    /// </summary>
    [Serializable]
    public enum AudioClipSourceType
    {
        /// <summary>
        /// Serializable, so the stored number follows member order; add new sources at the end.
        /// </summary>
        AttachedAudio,
        AvalancheResource
    }

    /// <summary>
    /// The state of establishing an audio conference
    /// </summary>
    public enum AudioConferenceEstablishState
    {
        /// <summary>
        /// EstablishFailed sits between Establishing and Established, so a numeric comparison such
        /// as state &gt;= Establishing does not mean progress.
        /// </summary>
        Establishing,
        EstablishFailed,
        Established,
        ShuttingDown,
        ShutDown
    }

    /// <summary>
    /// Polls the state of establishing an audio conference
    /// </summary>
    public delegate AudioConferenceEstablishState AudioConferenceEstablishmentStatePollMethod(AudioConferenceVariety variety, AudioConferenceEstablishState currentAction);

    /// <summary>
    /// The kind of audio conferencing used in a session
    /// </summary>
    public enum AudioConferenceVariety
    {
        /// <summary>
        /// AwaitingChoice is zero, so an unset variety reads as awaiting a choice and not as
        /// Disabled.
        /// </summary>
        AwaitingChoice,
        Disabled,
        BuiltIn,
        Skype
    }

    /// <summary>
    /// Handler for a change of the audio conferencing kind
    /// </summary>
    public delegate void AudioConferenceVarietyEventHandler(AudioConferenceVariety variety);

    /// <summary>
    /// Handler for received audio data
    /// </summary>
    public delegate void AudioDataHandler(FileType audioDataType, byte[] data);

    /// <summary>
    /// Handler for events raised by the audio manager
    /// </summary>
    public delegate void AudioManagerEventHandler(object sender, AudioManagerEventArgs args);

    /// <summary>
    /// The kind of event raised by the audio manager
    /// </summary>
    public enum AudioManagerEventType
    {
        PlaybackStarted,
        PlaybackLooping,
        PlaybackEnded,
        RecordingStarted,
        RecordingEnded,
        SoundUriNotAvailable
    }

    /// <summary>
    /// How long audio is recorded for
    /// </summary>
    public enum AudioRecordingOption
    {
        /// <summary>
        /// NSeconds names a length in seconds, but the enum itself does not carry that count.
        /// </summary>
        None,
        NextInject,
        NSeconds
    }

    /// <summary>
    /// Why audio is submitted
    /// </summary>
    public enum AudioSubmissionPurpose
    {
        UserMonitoring,
        SessionRecording
    }
}
