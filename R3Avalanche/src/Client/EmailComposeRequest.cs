/*
 * Carries what the local user is asked to send as an email: real-person and other recipients,
 * subject, body, cc and bcc, all fixed at construction and read through getters. The shorter
 * constructors chain into the six-argument one and fill the missing parts with null.
 * CreateEmailData turns the request into EmailData for the current user by joining every
 * recipient's email address into one comma-separated string, while ToString builds a readable
 * summary of the request.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client
{
	/// <summary>
	/// A request for one too send an email.  The message appears to come
	/// from the local user.
	/// </summary>
	public class EmailComposeRequest : EventArgs
	{
        /// <summary>
        /// Either recipient array may be null; only when both are null does IsNoRecipientSpecified
        /// report no recipients.
        /// </summary>
        RealPersonContact[] realRecipients;
        ICommunicationContact[] fakeRecipients;
        string subject;
        string bodyText;
        string cc;
        string bcc;

        public EmailComposeRequest() { }

        public EmailComposeRequest(RealPersonContact[] realContacts, ICommunicationContact[] fakeContacts)
            : this(realContacts, fakeContacts, null, null, null, null)
        { }

        public EmailComposeRequest(ICommunicationContact[] fakeContacts, string subject, string bodyText)
            : this(fakeContacts, subject, bodyText, null, null)
        { }

        /// <summary>
        /// Used for requests with no real recipients, so the real array is passed on as null.
        /// </summary>
        public EmailComposeRequest(ICommunicationContact[] fakeContacts, string subject, string bodyText, string cc, string bcc)
            : this(null, fakeContacts, subject, bodyText, cc, bcc)
        { }

        public EmailComposeRequest(RealPersonContact[] realRecipients, ICommunicationContact[] fakeRecipients, string subject, string bodyText, string cc, string bcc)
        {
            this.realRecipients = realRecipients;
            this.fakeRecipients = fakeRecipients;
            this.subject = subject;
            this.bodyText = bodyText;
            this.cc = cc;
            this.bcc = bcc;
        }

        public RealPersonContact[] RealRecipients    {   get { return this.realRecipients;   }   }

        public ICommunicationContact[] FakeRecipients   {   get { return this.fakeRecipients;  }   }

        public bool IsNoRecipientSpecified  {
            get {
                return (this.fakeRecipients == null && this.realRecipients == null);
            }
        }            
        
        public string Subject       {   get { return subject;           }   }

        public string BodyText      {   get { return bodyText;          }   }

        public string Cc            {   get { return cc;                }   }

        public string Bcc           {   get { return bcc;               }   }
        
        public EmailData CreateEmailData(string currentUser)
        {
            string recipients;
            // Non-null but empty arrays skip this branch yet still give an empty recipient string,
            // because the helper returns "" for an empty list.
            if (IsNoRecipientSpecified)
            {
                recipients = "";
            }
            else
            {
                // Real recipients come first, then the others, so two real contacts and one other
                // give "r1, r2, o1" in that order, each taken from Contact with the email address
                // type.
                List<ICommunicationContact> recipientsList = new List<ICommunicationContact>();
                if (realRecipients != null)
                {
                    recipientsList.AddRange(realRecipients);
                }
                if (fakeRecipients != null)
                {
                    recipientsList.AddRange(fakeRecipients);
                }

                recipients = recipientListToCommaSeparatedString(recipientsList, ContactType.EmailAddressId);
            }
            return new EmailData(currentUser, recipients, this.cc, this.bcc, this.subject, this.bodyText, true);
        }

        private static string recipientListToCommaSeparatedString(List<ICommunicationContact> recipients, ContactType contactType)
        {
            if (recipients == null || recipients.Count == 0)
            {
                return "";
            }
            // The first address seeds the string and each later one is prefixed with ", ", so no
            // trailing separator is left; three addresses a, b and c yield "a, b, c".
            string result = recipients[0].Contact(contactType);
            for(int i = 1; i < recipients.Count; i++)
            {
                result += ", " + recipients[i].Contact(contactType);                
            }
            return result;
        }

        public override string ToString()
        {
            return string.Format("Email to '{0}' subject '{1}'",
                getRecipientsString(), subject);
        }

        private string getRecipientsString()
        {
            string result = "";
            // Each group is joined by the utility on its own, and the two parts are linked with ",
            // " only when both produced text.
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
                // Used when both arrays are null or empty, giving for example "Email to 'nobody'
                // subject 'Hi'".
                return "nobody";
            }

            return result;
        }
	}
}
