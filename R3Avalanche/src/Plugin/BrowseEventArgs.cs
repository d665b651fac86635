using System;
using System.Collections.Generic;

namespace R3.Avalanche.Plugin
{
	/// <summary>
	/// Event args for a browse event.
	/// </summary>
	[Serializable]
	public class BrowseEventArgs : EventArgs
	{
		/// <summary>
		/// Starts false. It is the only member a handler can change to pass a decision back to
		/// whoever raised the event.
		/// </summary>
		private bool cancel;
		private readonly Dictionary<string, string> postData;
		private readonly Dictionary<string, string> getData;
		private readonly string destinationURL;

		/// <summary>
		/// Constructs a new BrowseEventArgs object.
		/// </summary>
		public BrowseEventArgs(string destinationURL, Dictionary<string, string> postData, Dictionary<string, string> getData)
		{
			// The dictionaries are kept by reference, not copied, so handlers can still change
			// their contents despite the readonly fields. Either may be null.
			this.postData = postData;
			this.getData = getData;
			this.destinationURL = destinationURL;
		}

		/// <summary>
		/// Indicates whether the browse should be cancelled.
		/// </summary>
		public bool Cancel
		{
			get { return cancel; }
			set { cancel = value; }
		}

		/// <summary>
		/// Represents the URL that is about to be navigated to.
		/// </summary>
		public string DestinationURL
		{
			get { return destinationURL; }
		}

		/// <summary>
		/// Represents any fields that are about to be POSTed.
		/// </summary>
		public Dictionary<string, string> PostData
		{
			get { return postData; }
		}

		/// <summary>
		/// Represents any fields that are about to be GETed.
		/// </summary>
		public Dictionary<string, string> GetData
		{
			get { return getData; }
		}
	}


}
