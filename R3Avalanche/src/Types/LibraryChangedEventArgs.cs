using System;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Notice of one change to the library: what kind of modification it was and the LibraryItemId
	/// of the affected item.
	/// </summary>
	[Serializable]
	public class LibraryChangedEventArgs : EventArgs
	{
		private ModificationType type;
		private int libraryItemId;

		/// <summary>
		/// type of modification to library
		/// like add or delete
		/// </summary>
		public ModificationType Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>
		/// the LibraryItemId
		/// of the effected item
		/// </summary>
		public int LibraryItemId
		{
			get
			{
				return libraryItemId;
			}
		}

		public LibraryChangedEventArgs(ModificationType type, int libraryItemId)
		{
			this.type = type;
			this.libraryItemId = libraryItemId;
		}

	}
}
