/*
 * Carries what the local user is asked to send as a text message: real-person recipients, other
 * recipients and the message text, each optional and fixed at construction. It exposes them
 * through getters, reports when neither recipient array was given, and builds a readable summary
 * in ToString.
 */
using System;
using System.Net.Mail;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client
{
	/// <summary>
	/// A request for one too send a text message.  This message appears to come
	/// from the local user.
	/// </summary>
	public class TextMessageComposeRequest : EventArgs
	{
        RealPersonContact[] realRecipients;
        ICommunicationContact[] fakeRecipients;
        string messageText;

        /// <summary>
        /// Leaves every field null, so IsNoRecipientSpecified is true and MessageText is null.
        /// </summary>
        public TextMessageComposeRequest()
        {}

        public TextMessageComposeRequest(ICommunicationContact[] fakeRecipients)
        {
            this.fakeRecipients = fakeRecipients;
        }

        public TextMessageComposeRequest(ICommunicationContact[] fakeRecipients, string messageText)
        {
            this.fakeRecipients = fakeRecipients;
            this.messageText = messageText;
        }

        public TextMessageComposeRequest(RealPersonContact[] realRecipients, ICommunicationContact[] fakeRecipients)
        {
            this.realRecipients = realRecipients;
            this.fakeRecipients = fakeRecipients;
        }

        public RealPersonContact[] RealRecipients   {   get { return this.realRecipients;   }   }

        public ICommunicationContact[] FakeRecipients    {   get { return this.fakeRecipients;    }   }

        public string MessageText    {   get { return this.messageText;    }   }

        public bool IsNoRecipientSpecified  
        {
            get
            {
                // Only null arrays count here; an empty but non-null array still counts as
                // recipients being specified.
                return (this.fakeRecipients == null && this.realRecipients == null);
            }
        }            

		public override string ToString()
		{
			return string.Format("Text message to '{0}'",
                getRecipientsString());
		}

        private string getRecipientsString()
        {
            string result = "";
            // The two groups are joined separately and linked with ", " only when both produced
            // text; with neither the summary reads "Text message to 'nobody'".
            if (realRecipients != null && realRecipients.Length != 0)
            {
                result += Utilities.ObjectArrayToCommaSeparatedString(realRecipients);
            }

            if (fakeRecipients != null && fakeRecipients.Length != 0)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += ", ";
                }
                result += Utilities.ObjectArrayToCommaSeparatedString(fakeRecipients);
            }

            if (string.IsNullOrEmpty(result))
            {
                return "nobody";
            }

            return result;
        }
	}
}
