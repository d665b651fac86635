/*
 * Records an email sent by a participant. The recipient list goes to the communication base as
 * real recipients with no fake ones, and the full EmailData is kept here. The EmailData is
 * serialized after the base fields and read back with an as-cast, which gives null rather than
 * throwing if the stored value is not EmailData. Synopsis summarizes by recipient counts, and
 * DetailsText lays out the message headers and body.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A user submission that relates to when a user participant has sent an email.
    /// </summary>
    [Serializable]
    public class UserEmailSentSubmission : UserCommunicationBase, ISerializable
    {
        private EmailData email;

        public UserEmailSentSubmission (string username, string[] recipients, EmailData email) 
            : base(username, recipients, null)
        {
            this.email = email;
        }

        #region Serialization

        protected UserEmailSentSubmission(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(UserEmailSentSubmission));
            email = info.GetValue("UserEmailSentSubmission_email", typeof(EmailData)) as EmailData;
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(UserEmailSentSubmission));
            info.AddValue("UserEmailSentSubmission_email", email);
        }        

        #endregion

        #region Properties
        public EmailData Email
        {
            get { return email; }
            set { email = value; }
        }
        #endregion

        public override string IconNickname
        {
            get { return TimelineIconIds.UserEmailSend; }
        }

        public override string Synopsis
        {
            get
            {
                // A null array counts as zero. Examples: one real and no fake gives "Email to
                // 'a'"; no real and one fake adds "(offline)"; two real and one fake give "Email
                // to 3 people"; two empty or null arrays give "Email to 0 people".
                int numFake = fakeRecipients == null ? 0 : fakeRecipients.Length;
                int numReal = realRecipients == null ? 0 : realRecipients.Length;
                
                if (numReal == 1 && numFake == 0)
                {
                    return string.Format("Email to '{0}'", realRecipients[0]);
                }
                else if (numReal == 0 && numFake == 1)
                {
                    return string.Format("Email to '{0}' (offline)", fakeRecipients[0]);
                }
                else
                {
                    return string.Format("Email to {0} people", numReal + numFake);
                }
            }
        }

        public override string DetailsText
        {
            // Needs a non-null email. Each header sits on its own line, with a blank line before
            // the subject and another before the body.
            get { return string.Format("From: {0}\nTo: {1}\nCC: {2}\nBCC: {3}\n\nSubject: {4}\n\n{5}", email.From, email.To, email.Cc, email.Bcc, email.Subject, email.Body); }
        }
    }
}
