namespace R3.Avalanche.Types
{
    /// <summary>
    /// Implement this for something like a lazy XmlDocument supplier (eg see WinMergeContentSource) that needs 
    /// to implement the SyncHash property for the single-rendezvous content transfer process.  The reason for this is to
    /// avoid an implicit dependence on loading the plugin code, just for the sake of finding out a hash value.
    /// </summary>
    public interface IPluginContentSource
    {
        /// <summary>
        /// Returns raw bytes; compare two hashes element by element, since == on arrays compares
        /// references.
        /// </summary>
        byte[] GetSynchronizationHash();
    }
}
