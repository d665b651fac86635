using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Stores the session instant messaging history. Wraps a List and provides synchronised access
    /// and serialization methods.
    /// </summary>
    public class InstantMessagingChatHistory
    {
        public void AddHistory(InstantMessageDetails message)
        {
            // Every access to history goes through the sync lock.
            lock (sync) history.Add(message);
        }

        public InstantMessageDetails LatestMessage
        {
            get
            {
                // Null when no message has been added yet.
                lock (sync) return history.LastOrDefault();
            }
        }

        /// <summary>
        /// Function for converting the string into a view readable rtf format.
        /// </summary>
        public string GenerateRichTextCode(IRoleAssignments roleAssignments)
        {
            // The lock is held for the whole build. A message added during the loop would
            // otherwise change the list while it is being enumerated, and List enumeration then
            // throws.
            lock (sync)
            {
                var richTextCode = new StringBuilder();
                richTextCode.Append(@"{\rtf1\ansi");

                richTextCode.Append(@"\deff0{\fonttbl{\f0\fnil\fcharset0 Segoe UI;}}");

                // The colour table starts with ";", so index 0 is the default colour, cf1 is grey,
                // cf2 is black and cf3 is blue. The message format refers to these indexes.
                richTextCode.Append(@"{\colortbl ;\red120\green120\blue120;\red0\green0\blue0;\red0\green0\blue255;}");

                foreach (InstantMessageDetails m in history)
                {
                    richTextCode.Append(m.GenerateRichTextCode(roleAssignments));
                }

                // RTF file must end with \par
                richTextCode.Append(@"\par" + "\r\n}");

                return richTextCode.ToString();
            }
        }

        public void Clear()
        {
            lock (sync) history.Clear();
        }

        #region private instance fields

        private object sync = new object();
		/// <summary>
		/// Don't access history directly to make sure thread safety is maintained
		/// </summary>
        public List<InstantMessageDetails> history = new List<InstantMessageDetails>();

        #endregion
    }

    [Serializable]
    public class InstantMessageDetails
    {
        // the login of the sender
        public string SenderLogin { get; set; }

        // the text content of the message
        public string Text { get; set; }

        // the display name of the person/trainer
        public string DisplayName { get; set; }

        // used when importing an instructor im
        public DateTime TimeStamp { get; set; }

        // used since a person may not be able to click the send button immediately (queueing an imobserver)
        // see GenerateRichTextCode
        public TimeSpan SessionTime { get; set; }

        /// <summary>
        /// Leaves DisplayName null and TimeStamp at DateTime.MinValue.
        /// </summary>
        public InstantMessageDetails(string senderLogin, string text)
        {
            this.SenderLogin = senderLogin;
            this.Text = text;
        }

        public InstantMessageDetails(string senderLogin, string displayName, string text)
        {
            this.SenderLogin = senderLogin;
            this.Text = text;
            this.DisplayName = displayName;
            // Stored in UTC and converted to local time only when rendered.
            this.TimeStamp = DateTime.UtcNow;
        }

        // when a person or trainer sends an IM the login of the recipients are set here to determine which trainer send
        // the IM
        public string[] RecipientLogins { get; set; }

        /// <summary>
        /// Function for converting the string into a view readable rtf format.
        /// </summary>
        public string GenerateRichTextCode(IRoleAssignments roleAssignments)
        {
            // roleAssignments must also implement IRoleLookup, or the cast throws. A null role is
            // shown as "Unknown Site".
            string role = ((IRoleLookup)roleAssignments).GetMainRoleForPerson(SenderLogin); 

            // Escaping the text keeps braces and backslashes in a message from breaking the RTF.
            string text = RtfUtils.RtfEscape(Text);

            // \fs20 sets 10 pt, because RTF sizes are in half points. The grey header line is
            // followed by a bullet line with the text in blue, and the closing \fs5 paragraph adds
            // a 2.5 pt gap.
            return string.Format("\\cf1\\fs20 {0} ({1}) {2}\\fs20  ({3})\\cf2\\par \\cf1\\bullet\\cf3  {4}\\par \r\n" + @"\fs5\par", TimeUtils.SessionTimeToString(SessionTime), TimeUtils.GetTimeDisplayString(TimeStamp.ToLocalTime()), DisplayName, role ?? "Unknown Site", text);
        }
    }
}
