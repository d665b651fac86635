using System.Collections.Generic;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Provide a full state of the SimArena at a point in time, for client download or disk serialization.
	/// </summary>
	public interface ISimArenaStateLog
	{
		/// <summary>
		/// The full snapshot for the point in time this log entry represents.
		/// </summary>
		SimArenaState SimArenaState { get; }

		/// <summary>
		/// Updates kept with the snapshot, as an ordered list.
		/// </summary>
		IList<ISimArenaUpdate> LatestStateUpdates { get; }

        /// <summary>
        /// An appropriate smiley-face character to denote display
        /// of this update in a log display
        /// </summary>
        /// <returns>Returns an enigmatic smiley icon letter to represent this update</returns>
        string IconNickname { get; }

        /// <summary>
        /// The synopsis string shown next to the icon to describe this update
        /// </summary>
	    string UpdatesSynopsis { get; }
	}
}
