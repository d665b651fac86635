using System;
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
	/// Base implementation of a AppInteraction class that holds a set of items that should
	/// be rendered when the AppInteraction file is exported to an XML format.
	/// </summary>
	[Serializable]
	public abstract class AppInteractionBase : UserSubmissionBase, IAppInteraction
	{
		/// <summary>
		/// Abstract base for logged application interactions that carry an app name and a
		/// significance.
		/// </summary>
		protected string appName;
		/// <summary>
		/// Never assigned in this class. AppInteraction sets and serializes it.
		/// </summary>
		protected AppInteractionType type;
		/// <summary>
		/// Medium applies only through the two-argument constructor. Deserialization falls back to
		/// Low instead.
		/// </summary>
		protected ActionSignificance significance = ActionSignificance.Medium;

		/// <summary>
		/// Initializes a new instance of the AppInteraction class with the values for
		/// the username and appName.
		/// </summary>
		/// <param name="username">The user that caused this AppInteraction.</param>
		/// <param name="appName">The name of the application.</param>
		public AppInteractionBase(string username, string appName)
			: base(username)
		{
			this.appName = appName;
		}

		public AppInteractionBase(string username, string appName, ActionSignificance significance)
			: base(username)
		{
			this.appName = appName;
			this.significance = significance;
		}

		#region Serialization Support

		/// <summary>
		/// Constructor to serialize an AppInteraction from a serialization stream.
		/// </summary>
		/// <param name="original_info">The serialization information from the stream.</param>
		/// <param name="context">The streaming context.</param>
		protected AppInteractionBase(SerializationInfo original_info, StreamingContext context)
			: base(original_info, context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (AppInteractionBase));
			appName = info.GetString("AppInteractionBase_appName");
			// A stream without significance gets Low, not the Medium field default.
			significance = (ActionSignificance) info.GetValue("AppInteractionBase_significance", typeof (ActionSignificance), ActionSignificance.Low);

		}

		/// <summary>
		/// Gets the data to serialize to the serialization stream.
		/// </summary>
		/// <param name="original_info">The serialization info for this object.</param>
		/// <param name="context">Serialization context</param>
		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData(original_info, context);
			// The class-name prefix on each key keeps these entries distinct from base-class
			// entries in the same SerializationInfo.
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AppInteractionBase));

			info.AddValue("AppInteractionBase_appName", appName);
			info.AddValue("AppInteractionBase_significance", significance);
		}

		#endregion

		/// <summary>
		/// Gets and sets the application that is the source of this AppInteraction
		/// </summary>
		public string AppName
		{
			get { return appName; }
			set { appName = value; }
		}

		/// <summary>
		/// Gets and sets the significance of the event represented by the AppInteraction
		/// </summary>
		public ActionSignificance Significance
		{
			get { return significance; }
			set { significance = value; }
		}

		/// <summary>
		/// Returns a type indicating the special processing that should occur for this AppInteraction in the arena.
		/// If the AppInteractionType is anything other than Normal, the interaction will not be placed in the
		/// AppInteractions list for the arena, and will instead be routed to the desired special handling.
		/// </summary>
		public AppInteractionType Type
		{
			get { return type; }
		}

		#region Overridden methods of UserSubmission

		/// <summary>
		/// Gets the icon to use for rendering this appInteraction as an ArenaEvent.
		/// </summary>
		public override string IconNickname
		{
			get { return TimelineIconIds.UserAppInteraction; }
		}

		#endregion
	}


	/// <summary>
	/// Records a user opening a delivered gift, such as an email, text or voice message.
	/// </summary>
	[Serializable]
	public class GiftInteraction : UserSubmissionBase
	{
		private GiftInteractionType type;
		private IGiftData giftData;

		public GiftInteraction(string username,
		                       TimeSpan startTime,
		                       GiftInteractionType type,
		                       IGiftData giftData)
			: base(username, startTime)
		{
			this.type = type;
			this.giftData = giftData;
		}

		public GiftInteractionType Type
		{
			get { return type; }
		}

		public IGiftData GiftData
		{
			get { return giftData; }
		}

		#region Overridden methods for UserSubmission

		public override string IconNickname
		{
			get
			{
				// The icon is chosen by the concrete gift data type. Any other type gets the Info
				// icon.
				if (giftData is EmailData)
					return TimelineIconIds.UserEmailOpen;
				else if (giftData is TextMessageData)
					return TimelineIconIds.UserTextOpen;
				else if (giftData is VoiceMessageData)
					return TimelineIconIds.UserVoiceOpen;
				return TimelineIconIds.Info;
			}
		}

		public override string Synopsis
		{
			get
			{
				// The offset is open time minus arrival time, so giftData must not be null. For
				// example, opening at 00:12:00 a gift that arrived at 00:10:00 gives a two-minute
				// offset.
				string offsetText = TimeUtils.TimeSpanToReadableString(startTime - giftData.SessionTime, true);
				string displayName = UserUtils.GetUserDisplayName(username);
				return string.Format("{0} was opened by {1} {2} after it arrived", giftData.Synopsis, displayName, offsetText);
			}
		}

		public override string DetailsText
		{
			get { return giftData.DetailsText; }
		}

		#endregion

		#region Serialization Support

		protected GiftInteraction(SerializationInfo original_info, StreamingContext context)
			: base(original_info, context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(GiftInteraction));
			// Neither entry has a default, so both must be present in the stream.
			type = (GiftInteractionType) info.GetValue("GiftInteraction_GiftInteractionType", typeof (GiftInteractionType));
			giftData = (IGiftData) info.GetValue("GiftInteraction_GiftData", typeof (IGiftData));
		}

		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData(original_info, context);
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(GiftInteraction));
			info.AddValue("GiftInteraction_GiftInteractionType", type);
			info.AddValue("GiftInteraction_GiftData", giftData);
		}

		#endregion
	}
}
