/*
 * Carries the contents of an email event: on top of the GiftBase sender and recipient fields it
 * holds cc, bcc, subject and body strings. The object is written and read through the
 * ISerializable pair (GetObjectData and the protected constructor), and OnDeserialization runs
 * after that. Equality and hashing combine the base result with the four strings. The synopsis and
 * display properties build short texts from the subject, sender and body. Two static helpers
 * convert between comma- or semicolon-separated text and name arrays, and the recipient lists are
 * built with them.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class EmailData : GiftBase, IScenarioEventContents, IDeserializationCallback
	{
		public EmailData() : base("", "", false)
		{}

		public EmailData(string from, bool fromRealPerson) : base(from, "", fromRealPerson)
		{}

		public EmailData(string from, string to, string cc, string bcc, string subject, string body, bool fromRealPerson) : base(from, to, fromRealPerson)
		{
			this.cc = cc;
			this.bcc = bcc;
			this.subject = subject;
			this.body = body;
		}

		private string cc = "";
		private string bcc = "";
		private string subject = "";
		private string body = "";

		// deserialize
		protected EmailData(SerializationInfo original_info, StreamingContext context)
			: base(original_info, context)
		{
            // deserialize using the api from Utilities\Versioning.cs
            var info = Versioning.GetDeserializer(original_info, context, typeof(EmailData));

		    // Each key must match the one GetObjectData writes, so renaming either side stops
		    // stored emails from being read back.
		    cc = info.GetString("EmailData_cc");
		    bcc = info.GetString("EmailData_bcc");
		    subject = info.GetString("EmailData_subject");
		    body = info.GetString("EmailData_body");
		}

        // serialize
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // The base fields are written before the email's own four values, in the same order
            // the deserializing constructor uses.
            base.GetObjectData(original_info, context);
            // serialize using the api from Utilities\Versioning.cs
            var info = Versioning.GetSerializer(original_info, context, typeof(EmailData));

            info.AddValue("EmailData_cc", cc);
            info.AddValue("EmailData_bcc", bcc);
            info.AddValue("EmailData_subject", subject);
            info.AddValue("EmailData_body", body);
        }

		public override void OnDeserialization(Object sender)
		{
			base.OnDeserialization(sender);
			// Runs after the whole object graph is rebuilt; each string field is passed by ref so
			// the helper can replace its value in place.
			Utilities.EnsureNonNullString(ref cc);
			Utilities.EnsureNonNullString(ref bcc);
			Utilities.EnsureNonNullString(ref subject);
			Utilities.EnsureNonNullString(ref body);
		}

		public override object Clone()
		{
			// A shallow copy is enough for the fields added here, since they are all immutable
			// strings.
			return (EmailData)this.MemberwiseClone();
		}

		public bool IsChangeInvisibleToDesignerPreview(IScenarioEventContents obj, ScenarioEventType injectType)
		{
			// Any difference counts as visible: the inject type is ignored, and the result is
			// plain object equality with obj.
			return Equals(obj);
		}

		public bool Equals(EmailData obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The static object.Equals tolerates null fields, so two emails whose cc is null on
			// both sides still match.
			return 	 base.Equals(obj) &&
				Equals(obj.cc, cc) &&
				Equals(obj.bcc, bcc) &&
				Equals(obj.subject, subject) &&
				Equals(obj.body, body);
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			return Equals(obj as EmailData);
		}

		public override int GetHashCode()
		{
			// Null fields contribute 0, and the same fields that Equals compares feed the hash, so
			// equal emails hash alike.
			return (((((base.GetHashCode() * 397) ^ (cc != null ? cc.GetHashCode() : 0)) * 397) ^ (bcc != null ? bcc.GetHashCode() : 0)) * 397 ^ (subject != null ? subject.GetHashCode() : 0)) * 397 ^ (body != null ? body.GetHashCode() : 0);
		}

	    public string[] GetAllUsedContentIds()
	    {
	        // Emails refer to no stored content, so there is nothing to report here or to
	        // substitute below.
	        return new string[0];
	    }

	    public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
	    {

	    }

	    public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor, Guid ownerId)
	    {

	    }

	    public void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName)
	    {
	        // No regions on emails. Do nothing.
	    }

		public string Cc { get { return cc;} set { cc = value; } }

		public string Bcc { get { return bcc; } set { bcc = value; } }

		public string Subject { get { return subject; } set { subject = value; } }

		public string Body { get { return body; } set { body = value; } }


		public override string Synopsis
		{
            get
            {
				// An empty or null sender is shown as someone, so subject Hi with no sender gives:
				// Email 'Hi' from someone.
				string from = String.IsNullOrEmpty(this.from) ? "someone": this.from;
				return string.Format("Email '{0}' from {1}", subject, from);
            }
		}

		public override string LongSynopsis
		{
			get
			{
				string from = String.IsNullOrEmpty(this.from) ? "someone" : this.from;
				return string.Format("Email '{0}' from {1}", subject, from);
			}
		}
		public override string ShortSynopsis { get { return "Email"; } }
		public override string DisplayLine
		{
			get { return string.Format("Subject: '{0}'", subject); }
		}

		public override string DetailsText
		{
			get { return body; }
		}

		// outputs an array of names suitable for the emails window. Omits recipients that are not known
		public string[] GetVisibleRecipientList()
		{
			// The separator lets an empty to or cc produce only an empty entry, which the parser
			// drops; to "a.Sam" with an empty cc gives {"a.Sam"}.
			return CommafiedToNameList(to + ", " + cc);		// ignore bcc
		}

		public string[] GetRecipientList()
		{
			return CommafiedToNameList(to + ", " + cc + ", " + bcc);
		}

		// utility function parses a list of comma seperated names "a.Sam, a.Hill" -> string[]{"a.Sam", "a.Hill"}
		public static string[] CommafiedToNameList(string text)
		{
			// Both ',' and ';' separate names, and duplicates are kept. For "a.Sam; ,a.Hill", the
			// first pass takes a.Sam, the second finds an empty name before the comma and skips
			// it, and the third takes a.Hill and empties text, giving {"a.Sam", "a.Hill"}. Empty
			// input yields an empty array; text must not be null.
			var names = new System.Collections.Specialized.StringCollection();
			
			do
			{
				text = text.Trim();
				// remove everything after the first comma and trim leading/trailing spaces
				int index = text.IndexOfAny(new char[] { ',', ';' });
				string name = index >= 0 ? text.Substring(0, index) : text;
				name = name.Trim();

				if (name != "") names.Add(name);
				
				if (index >= 0)
					text = text.Substring(index + 1, text.Length - index - 1);		// remove the name we just parsed
				else
					text = "";		// we're done
  
			} while (text.Trim() != "");

            // Convert to a string array (this could be optimized, but it's not especially called often)
            var namesArray = new string[names.Count];
		    names.CopyTo(namesArray, 0);
            return namesArray;
		}

		// utility function turns string[]{"a.Sam", "a.Hill"} into a comma seperated names "a.Sam, a.Hill"
		public static string NameListToCommafied(string[] names)
		{
			// Inverse of CommafiedToNameList for names without separators: {"a","b","c"} becomes
			// "a, b, c", and an empty array gives an empty string.
			string allNames = "";
			for (int i = 0; i < names.Length; i++)
			{
				allNames += names[i];
				if (i < names.Length - 1) allNames += ", ";
			}
			return allNames;
		}

		public bool ContainsText(string requiredKeywords)
		{
			// Case-insensitive search over body and subject joined with nothing between them; an
			// empty keyword matches every email.
			return (body + subject).ToLower().Contains(requiredKeywords.ToLower());
		}
	}
}
