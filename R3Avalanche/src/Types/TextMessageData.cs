/*
 * Carries a text message event: the GiftBase sender and recipient plus the message text and an
 * optional image content id. Both fields travel through the ISerializable constructor and
 * GetObjectData, and after deserialization only the text is forced non-null. The image id is the
 * only content reference, so it alone is reported by GetAllUsedContentIds and rewritten by
 * ApplyContentIdSubstitution. Synopsis, LongSynopsis and DisplayLine render the same text at
 * different lengths.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class TextMessageData : GiftBase, IScenarioEventContents, IDeserializationCallback
	{
		public TextMessageData() : base("", "", false)
        {
        }

        // used when the user sends the text message through one click
		public TextMessageData(string from, string text, bool fromRealPerson) : base(from, "", fromRealPerson)
        {
        	messageText = text;
        }

        // used when a participant sends the text message through one click
		public TextMessageData(string from, string to, string text, bool fromRealPerson) : base(from, to, fromRealPerson)
		{
			messageText = text;
		}

		private string messageText = "";

        /// <summary>
        /// Has no initializer: null means the message carries no image.
        /// </summary>
        private string imageContentId;

		// deserialize
		protected TextMessageData(SerializationInfo original_info, StreamingContext context)
			: base(original_info, context)
		{
            // deserialize using the api from Utilities\Versioning.cs
            var info = Versioning.GetDeserializer(original_info, context, typeof(TextMessageData));
		
		    messageText = info.GetString("TextMessageData_messageText");
		    imageContentId = info.GetString("TextMessageData_imageContentId", null);
		}

        // serialize
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            
            // serialize using the api from Utilities\Versioning.cs
            var info = Versioning.GetSerializer(original_info, context, typeof(TextMessageData));

            info.AddValue("TextMessageData_messageText", messageText);
            info.AddValue("TextMessageData_imageContentId", imageContentId);
        }
	
		public override void OnDeserialization(Object sender)
		{
			base.OnDeserialization(sender);
			// Only the text is normalized; imageContentId may remain null, which
			// GetAllUsedContentIds treats as no image.
			Utilities.EnsureNonNullString(ref messageText);
		}

		public string MessageText { get { return messageText; } set { messageText = value; } }

        public string ImageContentId
        {
            get { return imageContentId; }
            set { imageContentId = value; }
        }

		public override string Synopsis
		{
			get {
				string condensedText = "";
				if (messageText != null)
				{
					// Capped at 50 characters: a 120-character message shows its first 50 followed
					// by ..., while a message of exactly 50 is shown whole with no ellipsis; a
					// null text shows as empty quotes.
					int numChars = Math.Min(messageText.Length, 50);
					bool isAbbreviated = !(messageText.Length == numChars);
					condensedText = messageText.Substring(0, numChars);
					if (isAbbreviated) condensedText += "...";
				}
				string from = String.IsNullOrEmpty(this.from) ? "someone" : this.from;
				return string.Format("Text message from {0}: '{1}'", from, condensedText);
			}
		}

		public override string LongSynopsis
		{
			get
			{
				string from = String.IsNullOrEmpty(this.from) ? "someone" : this.from;
				// Full text with no cut-off; a null text prints as <No Text>.
				return string.Format("Text message from {0}: '{1}'", from, (messageText ?? "<No Text>"));
			}

		}
		public override string ShortSynopsis { get { return "Text Message"; } }
		public override string DisplayLine
		{
			get
			{
				string flatMessageText = messageText.Replace('\n', ' ').Replace('\r', ' ');	// the display doesn't display newline properly
				// Unlike the synopses, an empty sender is printed as it is rather than replaced by
				// someone.
				return string.Format("Message from {0}: {1}", from, flatMessageText);
			}
		}

		public override string DetailsText
		{
			get { return messageText; }
		}

		public override object Clone()
		{
			return (TextMessageData)this.MemberwiseClone();
		}

		public bool IsChangeInvisibleToDesignerPreview(IScenarioEventContents obj, ScenarioEventType injectType)
		{
			return Equals(obj);
		}

		public bool Equals(TextMessageData obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The cast selects the GiftBase comparison for the base part; static object.Equals
			// then compares the two fields, treating two nulls as equal.
			return base.Equals((GiftBase)obj)
				&& Equals(obj.messageText, messageText)
                && Equals(obj.imageContentId, imageContentId);
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return Equals(obj as TextMessageData);
		}

		public override int GetHashCode()
		{
			// unchecked lets the multiplication wrap on overflow instead of throwing in a checked
			// build.
			unchecked
			{
				int result = base.GetHashCode();
				result = (result*397) ^ (messageText != null ? messageText.GetHashCode() : 0);
                result = result ^ (imageContentId != null ? imageContentId.GetHashCode() : 0);
				return result;
			}
		}

		// for the xml editor
		public const string IMAGE_FIELD_NAME = "ImageField";
        public string[] GetAllUsedContentIds()
        {
            var set = new Set<string>();


            // The result holds zero or one id; null and empty ids are left out.
            if (!string.IsNullOrEmpty(imageContentId))
            {
                set.Include(imageContentId);
            }
            return set.ToArray();
        }

        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {
            // Do nothing :)
        }

        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor, Guid ownerId)
        {
            // The owner id is passed as a string together with the field name, and the returned
            // value replaces the stored id.
            imageContentId = contentIdSubstitutor.GetNewSubstitution(imageContentId, ownerId.ToString(), IMAGE_FIELD_NAME);
        }

	    public void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName)
	    {

	    }

		public override string ToString()
		{
			return DisplayLine;
		}

		public bool ContainsText(string requiredKeywords)
		{
			// A null text is searched as an empty string, so only an empty keyword matches it.
			return (messageText ?? "").ToLower().Contains(requiredKeywords.ToLower());
		}
	}
}
