namespace R3.Avalanche.Types
{
    /// <summary>
    /// ItemNotFound is 0, so an unset failure reads as not found rather than General.
    /// </summary>
    public enum TransferFailureType
    {
        /// <summary>
        /// Server failed to transfer the file to the client, because the file could not be found.
        /// </summary>
        ItemNotFound,

        /// <summary>
        ///Avalanche user chose to abort the transfer when prompted about low disk space.
        /// </summary>
        TransferAborted,

        General,
    }
}
