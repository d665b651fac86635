/*
 * Records a voice message sent by a participant; among the communication subclasses here, it is
 * the one that takes both real and fake recipient lists from its caller. The VoiceMessageData is
 * kept here and serialized after the base arrays, then restored with an as-cast that leaves null
 * for a value of another type. Synopsis summarizes by recipient counts and marks a lone fake
 * recipient as offline, while DetailsText is a fixed string.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A user submission that relates to when a user participant has sent an voice message.
    /// </summary>
    [Serializable]
    public class UserVoiceMessageSentSubmission : UserCommunicationBase, ISerializable
    {
        private VoiceMessageData voiceMessage;

        public UserVoiceMessageSentSubmission(string username, string[] realRecipients, string[] fakeRecipients, VoiceMessageData voiceMessage) 
        : base(username, realRecipients, fakeRecipients)
        {
            this.voiceMessage = voiceMessage;
        }

        #region Serialization
        protected UserVoiceMessageSentSubmission(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(UserVoiceMessageSentSubmission));
            voiceMessage = info.GetValue("UserVoiceMessageSentSubmission_voiceMessage", typeof(VoiceMessageData)) as VoiceMessageData;
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(UserVoiceMessageSentSubmission));
            info.AddValue("UserVoiceMessageSentSubmission_voiceMessage", voiceMessage);
        }        

        #endregion

        #region Properties
        public VoiceMessageData VoiceMessage
        {
            get { return voiceMessage; }
            set { voiceMessage = value; }
        }
        #endregion

        public override string IconNickname
        {
            get { return TimelineIconIds.UserVoiceSend; }
        }

        public override string Synopsis
        {
            get
            {
                // A null array counts as zero. Examples: one real gives "Voice message to 'a'";
                // one fake and no real gives "Voice message to 'b' (offline)"; one real plus one
                // fake falls to the count branch, "Voice message to 2 people".
                int numFake = fakeRecipients == null ? 0 : fakeRecipients.Length;
                int numReal = realRecipients == null ? 0 : realRecipients.Length;

                if (numReal == 1 && numFake == 0)
                {
                    return string.Format("Voice message to '{0}'", realRecipients[0]);
                }
                else if (numReal == 0 && numFake == 1)
                {
                    return string.Format("Voice message to '{0}' (offline)", fakeRecipients[0]);
                }
                else
                {
                    return string.Format("Voice message to {0} people", numReal + numFake);
                }
            }
        }

        public override string DetailsText
        {
            // The details never use voiceMessage, so every voice message shows the same text.
            get { return "No details"; }
        }
    }
}
