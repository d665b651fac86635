/*
 * Wraps a WhiteboardState as the content of a whiteboard inject and keeps one present: the
 * parameterless and Guid constructors, and OnDeserialization, create a blank board when none is
 * set. The constructor taking a board and Clone both copy the board, so two injects never share
 * state. Serialization stores only the board. Equality, hashing, content id listing, and Guid and
 * content id substitution are all passed on to the board.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class WhiteboardInjectData: IScenarioEventContents
	{
		private WhiteboardState whiteboard;

		public WhiteboardInjectData()
		{
			ensureWhiteboardExists(null);
		}

		public WhiteboardInjectData(Guid preferredBoardGuid)
		{
			ensureWhiteboardExists(preferredBoardGuid);
		}

		// Given a whiteboard, clone it for this new inject
		public WhiteboardInjectData(WhiteboardState whiteboard)
		{
			// Copy it rather than just keeping a reference, so that two injects don't end up modifying the same underlying state
			this.whiteboard = whiteboard.Clone();
		}

		/// <summary>
		/// Acts only when no board is set, so calling it again keeps the existing board; without a
		/// preferred Guid a new one is generated, and the new board is labelled Recipient.
		/// </summary>
		private void ensureWhiteboardExists(Guid? preferredGuid)
		{
			if (whiteboard == null)
			{
				var guid = preferredGuid ?? Guid.NewGuid();
				whiteboard = new WhiteboardState(guid, "Recipient");
			}
		}

		public object Clone()
		{
			WhiteboardInjectData clone = (WhiteboardInjectData)this.MemberwiseClone();
			// MemberwiseClone alone would share the board; replacing it with a copy keeps edits to
			// the clone from reaching the original.
			clone.whiteboard = this.whiteboard.Clone();
			return clone;
		}

	    public WhiteboardState Whiteboard
	    {
	        get { return whiteboard; }
	    }

		public string Synopsis
		{
			get { return whiteboard.TitleCaption; }
		}

		public string LongSynopsis
		{
			get
			{
				var builder = new StringBuilder();
				// The title comes first, or <No title>; the separator and text follow only when
				// the board holds non-blank text, so an empty board yields just the title line.
				builder.AppendLine(whiteboard.TitleCaption ?? "<No title>");
				string allText = whiteboard.AllTextOnBoard;
				if (!String.IsNullOrWhiteSpace(allText))
				{
					builder.AppendLine("----------");
					builder.Append(allText);
				}
				return builder.ToString();
			}
		}
		
		protected WhiteboardInjectData(SerializationInfo original_info, StreamingContext context)
		{
            // First retrieve a serialization info object initialized appropriately
            var info = Versioning.GetDeserializer(original_info, context, typeof(WhiteboardInjectData));

		    // Just get the whiteboard (if not available fall back to null)
		    this.whiteboard = info.GetValue("WhiteboardInjectData_whiteboard", (WhiteboardState)null);
		}

        public void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // First retrieve a serialization info object initialized appropriately
            var info = Versioning.GetSerializer(original_info, context, typeof (WhiteboardInjectData));

            // Just store the whiteboard
            info.AddValue("WhiteboardInjectData_whiteboard", this.whiteboard);
        }

		public void OnDeserialization(Object sender)
		{
            // A board missing from the stored data is replaced here by a blank one with a new
            // Guid, so the other members can rely on whiteboard being set.
            ensureWhiteboardExists(/* preferredGuid */ null);
        }

		public bool Equals(WhiteboardInjectData obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return Equals(obj.whiteboard, whiteboard);
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires an exact type match, so subclass instances never compare equal to this
			// type.
			if (obj.GetType() != typeof (WhiteboardInjectData)) return false;
			return Equals((WhiteboardInjectData) obj);
		}

		public override int GetHashCode()
		{
			return whiteboard.GetHashCode();
		}

		public bool IsChangeInvisibleToDesignerPreview(IScenarioEventContents obj, ScenarioEventType injectType)
		{
			return Equals(obj);
		}

	    public string[] GetAllUsedContentIds()
	    {
	        return whiteboard == null ? new string[0] : whiteboard.GetAllUsedContentIds();
	    }

	    public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
	    {
	        whiteboard.ApplyGuidSubstitution(guidSubstitutor);
	    }

	    public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor, Guid ownerId)
	    {
	        whiteboard.ApplyContentSubstitution(contentIdSubstitutor, ownerId);
	    }

	    public void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName)
	    {
	        // No regions on whiteboards. Do nothing.
	    }
	
	}

}
