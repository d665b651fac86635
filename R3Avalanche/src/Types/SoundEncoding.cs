/*
 * Encodings a sound can be stored in: MP3, WAV, WMA, OGG, or MixedAudio.
 */
namespace R3.Avalanche.Types
{
    public enum SoundEncoding
    {
        MP3,

        WAV,

        WMA,

        MixedAudio,

        OGG
    }
}
