namespace R3.Avalanche.Types
{
    /// <summary>
    /// NoConversionNeeded is 0, so an unset value reads as playable as is; ErrorOnAnalysis is kept
    /// apart from NonConvertable.
    /// </summary>
    public enum VideoFileConvertability
    {
        /// <summary>
        /// Indicates that video is in format that vault can play and that should not be converted
        /// </summary>
        NoConversionNeeded,

        /// <summary>
        /// file needs to be converted and is expected to be converted
        /// </summary>
        Convertable,

        /// <summary>
        /// File should not be converted. Possibly corrupted or other problem
        /// </summary>
        NonConvertable,

        /// <summary>
        /// error on analysing the media file
        /// </summary>
        ErrorOnAnalysis,

    }
}
