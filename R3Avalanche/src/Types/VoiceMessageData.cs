/*
 * Describes a voice message gift: a sender plus a description and a voice content id, with no
 * recipient. Equality and hashing combine the GiftBase result with both fields.
 */
using System;
using System.Linq;
using ProtoBuf;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class VoiceMessageData : GiftBase
    {
        private string description;
        private string contentId;

		public VoiceMessageData(string from, string description, string contentId, bool fromRealPerson) : base(from, "", fromRealPerson)
		{
			this.description = description;
            this.contentId = contentId;
		}

		public override string DisplayLine
		{
			get { return "Voice message"; }
		}

		public override string Synopsis
		{
			get { return String.Format("Voice message from {0}", from); }
		}

		public override string LongSynopsis{ get { return string.Format("Voice message from {0}", from); } }

		public override string ShortSynopsis
		{
			get { return "Voice message"; }
		}

		public override string DetailsText           // used to populate the columns in the GiftPackets grid.
		{
			// There is no detail text; callers get null rather than an empty string.
			get { return null; }
		}

		public string Description { get { return description; } set { description = value; } }
		public string VoiceContentId { get { return contentId; } set { contentId = value; } }

		// equality variants implemented. ReSharper did most of the work.
		public bool Equals(VoiceMessageData obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Static object.Equals compares the fields and treats two nulls as equal.
			return base.Equals(obj) && Equals(obj.description, description) && Equals(obj.contentId, contentId);
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return Equals(obj as VoiceMessageData);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int result = base.GetHashCode();
				// Null fields count as 0, and unchecked lets the 397 multiplications wrap.
				result = (result*397) ^ (description != null ? description.GetHashCode() : 0);
				result = (result*397) ^ (contentId != null ? contentId.GetHashCode() : 0);
				return result;
			}
		}

		public override object Clone()
		{
			// A shallow copy is enough here, since both fields added by this class are immutable
			// strings.
			return (VoiceMessageData) this.MemberwiseClone();
		}

    }
}
