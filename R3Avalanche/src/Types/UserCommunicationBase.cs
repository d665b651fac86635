/*
 * Shared base for outgoing communication submissions, storing two recipient lists: realRecipients
 * and fakeRecipients. Subclasses pass both through this constructor and read the protected fields
 * directly to build their synopses. This class serializes both arrays after the base submission
 * data. SentToTracks turns the real recipients into timeline track references.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Represents a communication from the human participant.  Currently only used for emails & text messages
    /// (not voice).
    /// </summary>
    [Serializable]
    public abstract class UserCommunicationBase : UserSubmissionBase, ISerializable
    {
        /// <summary>
        /// Either array may be null; the email and text-message subclasses pass null for
        /// fakeRecipients.
        /// </summary>
        protected string[] realRecipients;
        protected string[] fakeRecipients;

        public UserCommunicationBase(string username, string[] realRecipients, string[] fakeRecipients)
            : base(username)
        {
            this.realRecipients = realRecipients;
            this.fakeRecipients = fakeRecipients;
        }

        #region Serialization
        protected UserCommunicationBase(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (UserCommunicationBase));
            realRecipients = (string[]) info.GetValue("UserCommunicationBase_realRecipients", typeof (string[]));
            fakeRecipients = (string[]) info.GetValue("UserCommunicationBase_fakeRecipients", typeof (string[]));
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (UserCommunicationBase));
            // Each array is stored whole under a class-prefixed key, after the base data written
            // above.
            info.AddValue("UserCommunicationBase_realRecipients", realRecipients);
            info.AddValue("UserCommunicationBase_fakeRecipients", fakeRecipients);
        }
        #endregion

        #region Properties 
        public string[] RealRecipients
        {
            get { return realRecipients; }
            set { realRecipients = value; }
        }

        public string[] FakeRecipients
        {
            get { return fakeRecipients; }
            set { fakeRecipients = value; }
        }

        /// <summary>
        /// Builds a new array on every call, with one Person-zone TrackReference per real recipient
        /// in the same order. Fake recipients are left out, and realRecipients must not be null
        /// because its Length is read.
        /// </summary>
        public TrackReference[] SentToTracks
        {
            get
            {
                var elementsInvolved = new TrackReference[realRecipients.Length];

                for (int reco = 0; reco < realRecipients.Length; reco++)
                {
                    elementsInvolved[reco] = new TrackReference(ScenarioEventZone.Person, realRecipients[reco]);
                }

                return elementsInvolved;
            }
        }

        #endregion
    }
}
