using System;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Contains event data that reflects a locationManager event.
	/// </summary>
	[Serializable]
	public class LocationManagerEventArgs : EventArgs
	{
		/// <summary>
		/// Stores the login and new location exactly as given; neither is checked for null or
		/// empty.
		/// </summary>
		public LocationManagerEventArgs(string login, string newLocation)
		{
			this.login = login;
			this.newLocation = newLocation;
		}
		
		public string Login { get { return login; } }
		public string NewLocation { get { return newLocation; } }
		
		#region private impl

		private string login; // login of the client for which the location changed
		private string newLocation; // the new location of the specified client, i.e. "Aidpost 14"

		#endregion private impl
	}
}
