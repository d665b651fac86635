using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Update recording participants who moved. It is flagged for rebuilding on rejoin.
	/// </summary>
	[Serializable]
	public class SimArenaParticipantLocationUpdate : ISimArenaUpdate
	{
		/// <summary>
		/// SimArenaStateLog counts these logins when it builds its synopsis.
		/// </summary>
		public readonly string[] MoverLogins;
		public readonly string[] MoverNewLocations;

		public SimArenaParticipantLocationUpdate(string[] moverLogins, string[] moverNewLocations)
		{
			MoverLogins = moverLogins;
			MoverNewLocations = moverNewLocations;
		}

        #region ISimArenaUpdate Members

        /// <summary>
        /// Moving users is an update that shouldn't be delayed.  It is boomeranged back to to the user server so they see
        /// their new location right away.
        /// </summary>
		public SimArenaNotificationMode NotifyMode
		{
			get { return SimArenaNotificationMode.InstantNotify; }
		}

		public bool RequireReassemblyOnRejoin
		{
			get { return true; }
		}

		#endregion
	}
}
