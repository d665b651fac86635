/*
 * Declares audio levels: master playback volume, a set-only phone playback volume, and recording
 * sensitivity.
 */
namespace R3.Avalanche.Types
{
    public interface IPlayerExperienceController
    {
        float MasterPlaybackVolume { get; set;  }
        void SetPhonePlaybackVolume(float volume);
        float RecordingSensitivity { get; set; }
    }
}
