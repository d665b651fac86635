namespace R3.Avalanche.Types
{
    /// <summary>
    /// The direction of a file transfer.
    /// </summary>
    public enum TransferDirectionType
    {
        /// <summary>
        /// Upload is 0, so an unset direction reads as an upload.
        /// </summary>
        Upload,

        Download,
    }
}
