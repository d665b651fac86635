namespace R3.Avalanche.Types
{
    /// <summary>
    /// Interface that asks an item to force its capture 
    /// </summary>
    public interface IDeferredDataItemSource
    {
        /// <summary>
        /// Source id and defaults used to file the captured item.
        /// </summary>
        string SourceId { get; }
        string DefaultCategory { get; }
        FileType DefaultFileType { get; }

        /// <summary>
        /// Triggers an item to do its final capture. Some implementations may do this in their dispose method.
        /// </summary>
        void ForceFinishOfItemCapture();
    }
}
