using System;
using System.Collections.Generic;

namespace R3.Avalanche.Plugin
{
	/// <summary>
	///     The apps to appear in the start menu, sorted by menu name.
	/// </summary>
	public class StartMenuDetails
	{
		private AppDetails[] appDetails;
		/// <summary>
		/// Initializes a new instance of the <see cref="StartMenuDetails"/> class.
		/// </summary>
		/// <param name="appDetails">Definition of the things to appear in the start menu.</param>
		public StartMenuDetails(AppDetails[] appDetails)
		{
			// A null array gives an empty menu. The copy leaves the caller's array in its original
			// order.
			var sortedList = new List<AppDetails>(appDetails ?? new AppDetails[0]);
			// Uses AppDetails.CompareTo, so the entries are ordered by menu name.
			sortedList.Sort();
			
			this.appDetails = sortedList.ToArray();
		}

		/// <summary>
		///     Descriptions of the apps being supported by the application server.
		/// </summary>
		public AppDetails[] SupportedAppDetails
		{
			get { return appDetails; }
		}
	}

}
