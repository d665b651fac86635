using System.Linq;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// File is 0, so an unset type reads as a path on disk or network.
    /// </summary>
    public enum SoundUriType
    {
        /// <summary>
        /// File on the disk or network.
        /// </summary>
        File,

        /// <summary>
        /// Content already loaded into memory, pointed to by an address in memory.
        /// </summary>
        Content,

        /// <summary>
		/// Sound stored in DB as a module ID and the actual ID of the sound within that module.
        /// </summary>
        DatabaseContent,

        /// <summary>
		/// Uses the Microsoft speech API to produce speech from text.
        /// </summary>
        Speech,

        /// <summary>
        /// Reference to a stream in a specified zip file.
        /// </summary>
        ZipContent,

        /// <summary>
        /// Sound file embedded as a resource, pointed to by a resource URI.
        /// </summary>
        Resource,
    }
}
