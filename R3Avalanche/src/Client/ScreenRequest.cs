using System;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client
{
	/// <summary>
	/// A request to switch to a different part of the GUI.
	/// </summary>
	[Serializable]
	public class ScreenRequest : EventArgs
	{
		#region private
		private ScreenID screenID;	// Page to move to. //
		private InfoBank info;		// Optional additional information. //
		private NavStyle navStyle;	// How you got to this page. //
		private bool confirmScreenClose; // If the current screen has got state on it the user should be asked if they are sure they want to leave
		#endregion

		/// <summary>
		/// Convenience constructors fill the gaps: a screen alone gets NavStyle.NEWHOME, a screen
		/// with info gets FORWARD, and every one of them asks to confirm closing the current
		/// screen.
		/// </summary>
		public ScreenRequest(ScreenID screenID, InfoBank info, NavStyle navStyle, bool confirmScreenClose)
		{
			this.screenID = screenID;
			this.info = info;
			this.navStyle = navStyle;
			this.confirmScreenClose = confirmScreenClose;
		}

		/// <summary>
		/// Common supporting constructor with an empty information bank.
		/// </summary>
		/// <param name="screenID">Page the user wants to see.</param>
		public ScreenRequest(ScreenID screenID) :
			this(screenID, new InfoBank(), NavStyle.NEWHOME, true)
		{
		}

		/// <summary>
		/// Common supporting constructor with an empty information bank.
		/// </summary>
		/// <param name="screenID">Page the user wants to see.</param>
		/// <param name="navStyle">How the user got to the page.</param>
		public ScreenRequest(ScreenID screenID, NavStyle navStyle) :
			this(screenID, new InfoBank(), navStyle, true)
		{
		}

		/// <summary>
		/// Common supporting constructor which leaves navstyle unset, but normally,
		/// this is nicer to use as the information bank can't be left null.
		/// </summary>
		/// <param name="screenID">Page the user wants to see.</param>
		/// <param name="info">Information banke with information the page may
		/// require.</param>
		public ScreenRequest(ScreenID screenID, InfoBank info) :
			this(screenID, info, NavStyle.FORWARD, true)
		{
		}

		/// <summary>
		/// A common supporting constructor which sets screen to NONE and its
		/// information to a blank.
		/// </summary>
		/// <param name="navStyle"></param>
		public ScreenRequest(NavStyle navStyle)
			: this(ScreenID.None, null, navStyle, true)
		{}

		public ScreenID ScreenID
		{
			get
			{
				return this.screenID;
			}
		}

		/// <summary>
		/// Access to the information data saved in this screen request since it will get passed
		/// to a different part of the system.
		/// </summary>
		public InfoBank Info
		{
			get
			{
				// Null when the request was built from a NavStyle alone, which also sets
				// ScreenID.None. The other convenience constructors supply an empty InfoBank.
				return this.info;
			}
		}

		/// <summary>
		/// Access to the nav style of this screen request since it will get passed
		/// to a different part of the system.
		/// </summary>
		public NavStyle NavStyle
		{
			get
			{
				return this.navStyle;
			}
		}

		/// <summary>
		/// Access to the confirmScreenClose flag of this screen request since it will get passed
		/// to a different part of the system.
		/// </summary>
		public bool ConfirmScreenClose
		{
			get
			{
				return this.confirmScreenClose;
			}
		}
	}
}
