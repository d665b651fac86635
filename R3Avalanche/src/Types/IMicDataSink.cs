namespace R3.Avalanche.Types
{
    /// <summary>
    /// A sink for data with a single specific format
    /// </summary>
    public interface IMicDataSink
    {
        /// <summary>
        /// The one format this sink accepts; ReceiveMicData still names the format of each block it
        /// is given.
        /// </summary>
        FileType DesiredFormat { get; }

        /// <summary>
        /// Called by the MicSource to send new audio data in the desired format
        /// </summary>
        void ReceiveMicData(FileType dataFormat, byte[] data);
    }
}
