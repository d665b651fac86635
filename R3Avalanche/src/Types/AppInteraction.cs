using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Management.Instrumentation;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using NHibernate.Bytecode;
using NHibernate.Util;
using R3.Avalanche.Apps;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Dynamic implementation of an AppInteraction, meaning that items in the details list will be added
	/// as they are provided.
	/// </summary>
	[Serializable]
	public class AppInteraction : AppInteractionBase
	{
		/// <summary>
		/// Stays null until a constructor supplies a dictionary or the indexer adds the first
		/// entry. Every reader below handles null.
		/// </summary>
		protected string synopsis;
		protected Dictionary<string, object> details;

		/// <summary>
		/// Initializes a new instance of the AppInteraction class with the indicated synopsis.
		/// </summary>
		/// <param name="username">The username to use.</param>
		/// <param name="appName">The name of the application.</param>
		/// <param name="synopsis">A brief synopsis string to show in the arena report.</param>
		public AppInteraction(string username, string appName, string synopsis) : base(username, appName)
		{
			this.synopsis = synopsis;
		}

		public AppInteraction(string username, string appName, ActionSignificance significance, string synopsis) : base(username, appName, significance)
		{
			this.synopsis = synopsis;
		}

		/// <summary>
		/// Initializes a new instance of the AppInteraction class with the specified synopsis and
		/// details items stored as a Dictionary.
		/// </summary>
		/// <param name="username">The name of the user submitting the interaction.</param>
		/// <param name="appName">The name of the application.</param>
		/// <param name="synopsis">A brief synopsis string to show in the arena report.</param>
		/// <param name="details">A dictionary of key-value pairs to store in the arena report.</param>
		public AppInteraction(string username, string appName, string synopsis, Dictionary<string, object> details) : base(username, appName)
		{
			this.synopsis = synopsis;
			this.details = details;
		}

		public AppInteraction(string username, string appName, ActionSignificance significance, string synopsis, Dictionary<string, object> details) : base(username, appName, significance)
		{
			this.synopsis = synopsis;
			this.details = details;
		}

		/// <summary>
		/// Interactions not tied to a user or app get empty strings for both.
		/// </summary>
		public AppInteraction(string synopsis, ActionSignificance significance) : base("", "", significance)
		{
			this.synopsis = synopsis;
		}

		public AppInteraction(string synopsis, Dictionary<string, object> details, ActionSignificance significance) : base("", "", significance)
		{
			this.synopsis = synopsis;
			this.details = details;
		}

		/// <summary>
		/// Returns a AppInteraction that notifies a plugin that it has been created and is ready to accept events.
		/// </summary>
		/// <returns>A new AppInteraction of type StartApplication</returns>
		public static AppInteraction CreateNewStartAppInteraction(string username, string appName)
		{
			AppInteraction newInteraction = new AppInteraction(username, appName, ActionSignificance.Low, "Starting Application");
			// No constructor takes a type, so it is set after construction. Any non-Normal type
			// sends the interaction to special handling instead of the arena list.
			newInteraction.type = AppInteractionType.StartApplication;
			return newInteraction;
		}

		public static AppInteraction CreateNewStopAppInteraction(string username, string appName)
		{
			AppInteraction newInteraction = new AppInteraction(username, appName, ActionSignificance.Low, "Stopping Application");
			newInteraction.type = AppInteractionType.StopApplication;
			return newInteraction;
		}

		#region Serialization Support

		/// <summary>
		/// Constructor for serialization support.
		/// </summary>
		/// <param name="original_info">The serialization information provided by the formatter.</param>
		/// <param name="context">The streaming context of the formatter.</param>
		protected AppInteraction(SerializationInfo original_info, StreamingContext context)
			: base(original_info, context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (AppInteraction));
			// Type is stored at this level because the base class does not serialize it.
			type = (AppInteractionType) info.GetValue("AppInteraction_type", typeof (AppInteractionType));
			synopsis = info.GetString("AppInteraction_synopsis");
			// Null details are written as null and come back null.
			details = (Dictionary<string, object>)info.GetValue("AppInteraction_details", typeof(Dictionary<string, object>));
		}

		/// <summary>
		/// Gets the data to serialize to the serialization stream.
		/// </summary>
		/// <param name="original_info">The serialization info for this object.</param>
		/// <param name="context">Serialization context</param>
		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData(original_info, context);

			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (AppInteraction));
			info.AddValue("AppInteraction_type", type);
			info.AddValue("AppInteraction_synopsis", synopsis);
			info.AddValue("AppInteraction_details", details);
		}

		#endregion

		/// <summary>
		/// Adds or removes a value in the details list, thereby allowing the details list to be imitation
		/// of a dynamic array as the plugin or AppInteraction user provides.
		/// </summary>
		public object this[string detailName]
		{
			set
			{
				// Created lazily on the first write. Assigning an existing key overwrites its
				// value.
				if (details == null)
					details = new Dictionary<string, object>();

				details[detailName] = value;
			}
		}

		/// <summary>
		/// Gets a string array of the names of the details logged by this AppInteraction.
		/// </summary>
		public ICollection<string> DetailKeysProvided
		{
			get
			{
				// Returns null, not an empty collection, when there are no details. Otherwise
				// returns the dictionary's live key collection.
				if(details == null)
					return null;
				return details.Keys;
			}
		}

		/// <summary>
		/// Gets the value in the details list for the specified key.
		/// </summary>
		/// <param name="detailKey"></param>
		/// <returns></returns>
		public object GetValueForDetailKey(string detailKey)
		{
			if (details != null && details.ContainsKey(detailKey)) 
				return details[detailKey];
			
			// A missing key returns this placeholder rather than null. It cannot be told apart
			// from a stored value with the same text.
			return "[Not Available]";
		}

		#region Overridden Methods of UserSubmission

		/// <summary>
		/// Gets the synopsis string.
		/// </summary>
		public override string Synopsis
		{
			get {return synopsis;}
		}

		/// <summary>
		/// Gets the details of this AppInteraction as a string displayed in the header panel.
		/// </summary>
		public override string DetailsText
		{
			get
			{
				if (details != null)
				{
					string results = "";
					foreach (KeyValuePair<string, object> entry in details)
					{
						// Each entry gets its own CRLF-terminated line, such as "count = 3\r\n",
						// in dictionary enumeration order.
						results += String.Format("{0} = {1}\r\n", entry.Key, entry.Value);
					}
					return results;
				}
				return "";
			}
		}

		/// <summary>
		/// Gets the caption to display in the timeline arena event item as its Tooltip.
		/// </summary>
		public override string LongCaption
		{
			// App "Mail" with synopsis "Sent" gives "Mail: Sent".
			get { return string.Format("{0}: {1}", appName, synopsis); }
		}

		#endregion
	}

}
