namespace R3.Avalanche.Types
{
    public interface IPlayingSound
    {
        void Stop();
        void Pause();
        void Resume();

        string SoundId { get; }

        SoundURI ResourceIdentifier { get; }

        bool Looping { get; }

        IAudioManager AudioManager { get; }

        /// <summary>
        /// Gets or sets the position of playback
        /// </summary>
        long Position { get; set; }

        /// <summary>
        /// Gets the length of the sound
        /// </summary>
        long Length { get; }

        /// <summary>
        /// Position and Length are longs in their own units; this gives the length in seconds.
        /// </summary>
        double TotalDurationInSeconds { get; }

        int VolumeLevel { get; set; }
    }
}
