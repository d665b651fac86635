namespace R3.Avalanche.Types
{
    /// <summary>
    /// Something that provides progress updates whilst uploading or downloading files
    /// </summary>
    public interface IProgressCallbackTarget
    {
        /// <summary>
        /// A long rather than an int, so byte counts past 2 GB do not overflow.
        /// </summary>
        void TransferProgressCallback(ITransferrableObject transferKey, long transferredBytes);
    }
}
