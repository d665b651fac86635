using System;

namespace R3.Avalanche.Plugin
{
	/// <summary>
	/// Describes a change in application state.
	/// </summary>
	/// <remarks>
	///     Note that this class is serialization marked, since it may need to appear in serialized form mid-exercise.
	/// </remarks>
	[Serializable]
	public sealed class AppStateChange
	{
		private string changeType = "";
		private string data = "";
		/// <summary>
		/// Constructs a new AppStateChange object.
		/// </summary>
		public AppStateChange(string changeType, string data)
		{
			// Values are stored as given, null included, so the empty-string defaults only hold
			// when nothing is passed in.
			this.changeType = changeType;
			this.data = data;
		}

		/// <summary>
		/// Returns the type of this state change.
		/// </summary>
		public string ChangeType
		{
			get { return changeType; }
			set { changeType = value; }
		}

		/// <summary>
		/// Returns any data relevant to the given app state change event.
		/// </summary>
		public string Data
		{
			get { return data; }
			set { data = value; }
		}
	}
}
