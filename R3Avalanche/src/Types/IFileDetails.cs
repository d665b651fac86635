namespace R3.Avalanche.Types
{
    /// <summary>
    /// Interface that can be used to read information about a file, if the concrete implementations support readonly parts of these members
    /// </summary>
    public interface IFileDetails
    {
        /// <summary>
        /// ID (usually unique key) of this path
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Human-readable text description of the file
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// User-definable category that this file falls into
        /// </summary>
        string Category { get; set; }

        /// <summary>
        /// Last date and time that this file was modified
        /// </summary>
        System.DateTime Timestamp { get; set; }

        /// <summary>
        /// Type of this file
        /// </summary>
        FileType Type { get; set; }

        /// <summary>
        /// Length in seconds if this media file has a duration. If not media file should be set to zero
        /// </summary>
        double Duration { get; set; }

        /// <summary>
        /// To store the size in bytes of the file on the disk
        /// </summary>
        long DataLength { get; set; }

        /// <summary>
        /// The md5 hash of the file
        /// </summary>
        string MD5Hash { get; set; }

        /// <summary>
        /// The location of the file storage
        /// </summary>
        ContentFileStorageLocation StorageLocation { get; set; }

        /// <summary>
        /// Tests that this instance passes the filter
        /// </summary>
        /// <param name="filterText">the text to filter against</param>
        /// <returns>True if the component of this instance pass the supplied filter</returns>
        bool PassesFilter(string filterText);
    }
}
