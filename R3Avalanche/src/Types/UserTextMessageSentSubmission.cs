/*
 * Records a text message sent by a participant. Recipients go to the communication base as real
 * recipients with no fake list, and the message content is held here as TextMessageData. The
 * content is serialized after the base's recipient arrays and restored with an as-cast, which
 * leaves null if the stored value is of another type. Synopsis summarizes by recipient counts, and
 * DetailsText shows only the message text.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A user submission that relates to when a user participant has sent a text message.
    /// </summary>
    [Serializable]
    public class UserTextMessageSentSubmission : UserCommunicationBase, ISerializable
    {
        private TextMessageData textMessage;

        public UserTextMessageSentSubmission(string username, string[] recipients, TextMessageData textMessage) 
            : base(username, recipients, null)
        {
            this.textMessage = textMessage;
        }

        #region Serialization
        protected UserTextMessageSentSubmission(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(UserTextMessageSentSubmission));
            textMessage = info.GetValue("UserTextMessageSentSubmission_textMessage", typeof(TextMessageData)) as TextMessageData;
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(UserTextMessageSentSubmission));
            info.AddValue("UserTextMessageSentSubmission_textMessage", textMessage);
        }
        #endregion

        #region Properties
        public TextMessageData TextMessage
        {
            get { return textMessage; }
            set { textMessage = value; }
        }
        #endregion

        public override string IconNickname
        {
            get { return TimelineIconIds.UserTextSend; }
        }

        public override string Synopsis
        {
            get
            {
                // A null array counts as zero. Examples: one real recipient gives "Text message to
                // 'a'"; one fake and no real names that fake recipient in the same form; three
                // recipients in total give "Text message to 3 people".
                int numFake = fakeRecipients == null ? 0 : fakeRecipients.Length;
                int numReal = realRecipients == null ? 0 : realRecipients.Length;

                if (numReal == 1 && numFake == 0)
                {
                    return string.Format("Text message to '{0}'", realRecipients[0]);
                }
                else if (numReal == 0 && numFake == 1)
                {
                    return string.Format("Text message to '{0}'", fakeRecipients[0]);
                }
                else
                {
                    return string.Format("Text message to {0} people", numReal + numFake);
                }
            }
        }

        public override string DetailsText
        {
            // Needs a non-null textMessage; recipients and any other fields are not part of the
            // details.
            get { return textMessage.MessageText; }
        }
    }
}
