/*
 * Plays sounds by string id from a SoundURI, once or looped, and returns an IPlayingSound handle.
 * Sounds stop by handle, by id or all at once, and file recording is controlled separately.
 */
using System.Net.Configuration;

namespace R3.Avalanche.Types
{
    public interface IAudioManager
    {
        event AudioManagerEventHandler AudioManagerEvents;

        IPlayingSound PlaySound(string soundId, SoundURI soundURI);
        IPlayingSound LoopSound(string soundId, SoundURI soundURI);
        IPlayingSound PlaySound(string soundId, SoundURI soundURI, bool loop);
        void StopSound(IPlayingSound sound);
        void StopSound(string soundId);
        void StopAllSounds();

        void StartRecording(string filename);
        int[] GetEncoderRates();
        void StopRecording();
    }
}
