using System;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Values equal the native MOVEFILE_ constants given to MoveFileEx and must not be renumbered;
	/// combine with bitwise or, e.g. MOVEFILE_REPLACE_EXISTING | MOVEFILE_WRITE_THROUGH is 0x9.
	/// </summary>
	[Flags()]
	public enum MoveFileFlags
	{
		/// <summary>
		/// If a file named the same as the new file already exists, the MoveFileEx function replaces the 
		/// existing file. If a directory named the same as the new directory already exists, the 
		/// function succeeds only if the existing directory is empty.
		/// </summary>
		/// <remarks>The MOVEFILE_REPLACE_EXISTING value is invalid when lpNewFileName specifies a
		/// directory.
		/// </remarks>
		MOVEFILE_REPLACE_EXISTING = 0x00000001,

		/// <summary>
		/// If the file is to be moved to a different volume, the function simulates the move by using
		/// the CopyFile and DeleteFile functions.
		/// </summary>
		/// <remarks>This value cannot be used with MOVEFILE_DELAY_UNTIL_REBOOT.</remarks>
		MOVEFILE_COPY_ALLOWED = 0x00000002,

		/// <summary>
		/// The system does not move the file until the operating system is restarted.
		/// </summary>
		/// <remarks>The system moves the file immediately after AUTOCHK is executed, but before creating
		/// any paging files. Consequently, this parameter enables the function to delete paging files from previous
		/// startups.
		/// This value can only be used if the process is in the context of a user who belongs to the
		/// administrators group or the SE_RESTORE_NAME privilege is set.
		/// This value cannot be used with MOVEFILE_COPY_ALLOWED.
		/// </remarks>
		MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,

		/// <summary>
		/// The function does not return until the file has actually been moved on the disk.
		/// </summary>
		/// <remarks>Setting this value guarantees that a move performed as a copy and delete operation
		/// is flushed to disk before the function returns. The flush occurs at the end of the copy operation. 
		/// </remarks>
		MOVEFILE_WRITE_THROUGH = 0x00000008,

		/// <summary>
		/// Reserved for future use.
		/// </summary>
		MOVEFILE_CREATE_HARDLINK = 0x00000010,

		/// <summary>
		/// Reserved for future use.
		/// </summary>
		MOVEFILE_FAIL_IF_NOT_TRACKABLE = 0x00000020
	}
}
