/*
 * Defines timeline entries for a user's phone call events, radio channel subscription changes and
 * receipt of delayed injects. Each type serializes its own fields after the base fields under
 * class-prefixed keys and restores them in its serialization constructor. Display text comes from
 * switches over an activity or modification enum. The phone type draws on its two contacts and a
 * conversation synopsis, the radio type on a channel id, and the inject type defers to the wrapped
 * ScenarioEvent. The phone and inject types set the inherited groupGuid, from a caller-given Guid
 * or from the inject's UniqueItemId.
 */
using System;
using System.Linq;
using System.Text;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;
using System.ComponentModel;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// One phone call step or spoken line between an originator and a recipient contact. It has an
    /// optional attachment and a conversation synopsis that is used only for speech activities.
    /// </summary>
    [Serializable]
    public class UserPhoneCallAction : UserSubmissionWithAttachmentBase
    {
        public string ConversationSynopsis
        {
            get;
            private set;
        }
         
            
        /// <summary>
        /// Only Activity has a public setter; changing it after construction changes both the icon
        /// and the synopsis chosen below.
        /// </summary>
        public PhoneActivity Activity
        {
            get;
            set;
        }

        public ICommunicationContact Originator
        {
            get;
            private set;
        }

        public ICommunicationContact Recipient
        {
            get;
            private set;
        }

        /// <summary>
        /// Uses the base overload without a duration. The guid is stored in the inherited
        /// groupGuid, so entries built with the same guid share a group value.
        /// </summary>
        public UserPhoneCallAction(string username, TimeSpan startTime, PhoneActivity activity, string category, ICommunicationContact originator, ICommunicationContact recipient, string contentId, string conversationSynopsis, Guid guid)
            : base(username, category, startTime, contentId)
        {
            Activity = activity;
            this.Originator = originator;
            this.Recipient = recipient;
            this.ConversationSynopsis = conversationSynopsis;

            this.groupGuid = guid;
        }

        protected UserPhoneCallAction(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = original_info.GetDeserializer(context, typeof(UserPhoneCallAction));
            Activity = (PhoneActivity)info.GetValue("UserPhoneCallAction_activity", typeof(PhoneActivity));
            Originator = (ICommunicationContact)info.GetValue("UserPhoneCallAction_originator", typeof(ICommunicationContact));
            Recipient = (ICommunicationContact)info.GetValue("UserPhoneCallAction_recipient", typeof(ICommunicationContact));

            // older data keeps the contacts in the call details
            if (Originator == null || Recipient == null)
            {
                // If either contact is missing, both are replaced from the call details, and the
                // content id read by the base is overwritten with the one stored there.
                PhoneCallDetails callDetails = (PhoneCallDetails)info.GetValue("UserPhoneCallAction_callDetails", typeof(PhoneCallDetails));
                Originator = callDetails.Originator;
                Recipient = callDetails.Recipient;
                this.contentId = callDetails.ContentId;
            }

            // Null is the fallback when no synopsis was stored.
            ConversationSynopsis = info.GetString("UserPhoneCallAction_conversationSynopsis", null);
        }

        public override void GetObjectData(SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            // The call details entry is not written here, so only the fallback branch in the
            // constructor reads it.
            ISerializationInfo info = original_info.GetSerializer(context, typeof(UserPhoneCallAction));
            info.AddValue("UserPhoneCallAction_activity", Activity);
            info.AddValue("UserPhoneCallAction_originator", Originator);
            info.AddValue("UserPhoneCallAction_recipient", Recipient);
            info.AddValue("UserPhoneCallAction_conversationSynopsis", ConversationSynopsis);
        }


        /// <summary>
        /// Start events get their own icons (ring, dial, answer). Each way a call ends, is rejected
        /// or fails maps to UserPhoneCallEnd, and speech maps to the user or robot talk icon. An
        /// unlisted activity throws NotImplementedException, unlike Synopsis, which returns "?".
        /// </summary>
        public override string IconNickname
        {
            get { 
                switch (Activity)
                {
                    case PhoneActivity.MyPhoneRings: return TimelineIconIds.UserPhoneCallRing;

                    case PhoneActivity.IAnswer: return TimelineIconIds.UserPhoneCallAnswer;
                    case PhoneActivity.IReject: return TimelineIconIds.UserPhoneCallEnd;
                    case PhoneActivity.IDial: return TimelineIconIds.UserPhoneCallStart;
                    case PhoneActivity.TheyAreBusy: return TimelineIconIds.UserPhoneCallEnd;
                    case PhoneActivity.TheyReject: return TimelineIconIds.UserPhoneCallEnd;
                    case PhoneActivity.ICancel: return TimelineIconIds.UserPhoneCallEnd;
                    case PhoneActivity.TheyDontAnswer: return TimelineIconIds.UserPhoneCallEnd;
                    case PhoneActivity.TheyAnswer: return TimelineIconIds.UserPhoneCallAnswer;
                    case PhoneActivity.IHangUp: return TimelineIconIds.UserPhoneCallEnd;
                    case PhoneActivity.TheyHangUp: return TimelineIconIds.UserPhoneCallEnd;
                    case PhoneActivity.SystemForcedHangUp: return TimelineIconIds.UserPhoneCallEnd;
                    case PhoneActivity.ConversationParticipantSpeak: return TimelineIconIds.UserTalks;
                    case PhoneActivity.ConversationRobotSpeak: return TimelineIconIds.RobotTalks;
                    default: throw new NotImplementedException("requesting icon for unknown phone activity");
                }
             }
        }

        public override string Synopsis
        {
            get { 
                // Both display names are read before the switch, so Originator and Recipient must
                // be non-null even for speech activities that do not use them.
                string originatorDisplayName = this.Originator.DisplayName;
                string receiverDisplayName = this.Recipient.DisplayName;

                switch (Activity)
                {
                    // The wording names whichever side acted first: receiver-side events start
                    // with the recipient, caller-side events with the originator. Example: with
                    // originator Alpha and recipient Bravo, IDial gives "Alpha placed a phone call
                    // to Bravo" and TheyAnswer gives "Bravo answers a call from Alpha".
                    case PhoneActivity.MyPhoneRings: return String.Format("{0}'s phone rings", receiverDisplayName);

                    case PhoneActivity.TheyAnswer:
                    // Paired cases share text: TheyAnswer reads the same as IAnswer, and
                    // TheyReject the same as IReject. Their icons also match, so the display does
                    // not tell them apart.
                    case PhoneActivity.IAnswer: return String.Format("{0} answers a call from {1}", receiverDisplayName, originatorDisplayName);
                        
                    case PhoneActivity.TheyReject:
                    case PhoneActivity.IReject: return String.Format("{0} rejects a call from {1}", receiverDisplayName, originatorDisplayName);

                    case PhoneActivity.IDial: return String.Format("{0} placed a phone call to {1}", originatorDisplayName, receiverDisplayName);

                    case PhoneActivity.TheyAreBusy: return String.Format("{0} gets busy tone when calling {1}", originatorDisplayName, receiverDisplayName);

                    case PhoneActivity.ICancel: return String.Format("{0} cancels a phone call to {1}", originatorDisplayName, receiverDisplayName);

                    case PhoneActivity.TheyDontAnswer: return String.Format("{0} doesn't answer a call from {1}", receiverDisplayName, originatorDisplayName);
                    

                    case PhoneActivity.IHangUp: return String.Format("{0} hangs up on a call to {1}", originatorDisplayName, receiverDisplayName);
                    case PhoneActivity.TheyHangUp: return String.Format("{0} hangs up on a call from {1}", receiverDisplayName, originatorDisplayName);
                    // SystemForcedHangUp names the recipient as the party forced off the call.
                    case PhoneActivity.SystemForcedHangUp: return String.Format("System forces {0} to hang up on a call from {1}", receiverDisplayName, originatorDisplayName);
                    case PhoneActivity.ConversationRobotSpeak: 
                    // Speech entries show the stored ConversationSynopsis, which may be null.
                    case PhoneActivity.ConversationParticipantSpeak: return this.ConversationSynopsis;

                    default: return "?";
                }
            }
        }

        public override string DetailsText
        {
            get { return "No Details"; }
        }

         
    }

    /// <summary>
    /// Tracks a user joining, switching or leaving radio channels.
    /// </summary>
    [Serializable]
    public class UserRadioChannelSubscribeAction : UserSubmissionBase
    {
        /* Stores wether user joined or left a channel */
        private ModificationType modificationType;
        /* Stores channel id joined by user */
        private string channelId;

        /// <summary>
        /// Creates action where user switched (subscribed) to a Radio channel.
        /// </summary>
        public static UserRadioChannelSubscribeAction CreateSwitchAction(String login, TimeSpan sessionTime, String subscribedChannelId)
        {
            // A switch is recorded as Modified, together with the channel switched to.
            return new UserRadioChannelSubscribeAction(login, sessionTime, ModificationType.Modified, subscribedChannelId);
        }

        /// <summary>
        /// Creates action where user subscribed to a Radio channel.
        /// </summary>
        public static UserRadioChannelSubscribeAction CreateSubscribeAction(String login, TimeSpan sessionTime, String subscribedChannelId)
        {
            // Subscribing is recorded as Added and unsubscribing as Removed, each with the channel
            // concerned.
            return new UserRadioChannelSubscribeAction(login, sessionTime, ModificationType.Added, subscribedChannelId);
        }

        /// <summary>
        /// Creates action where user unsubscribed to a Radio channel.
        /// </summary>
        public static UserRadioChannelSubscribeAction CreateUnsubscribeAction(String login, TimeSpan sessionTime, String unsubscribedChannelId)
        {
            return new UserRadioChannelSubscribeAction(login, sessionTime, ModificationType.Removed, unsubscribedChannelId);
        }

        /// <summary>
        /// Creates action where user removed all subscriptions.
        /// </summary>
        public static UserRadioChannelSubscribeAction CreateClearAction(String login, TimeSpan sessionTime)
        {
            // Clearing has no single channel, so channelId is null; Synopsis does not use it in
            // this case.
            return new UserRadioChannelSubscribeAction(login, sessionTime, ModificationType.Cleared, null);
        }


        /// <summary>
        /// Private, so instances come only from the factory methods; the base overload takes no
        /// category and no duration.
        /// </summary>
        private UserRadioChannelSubscribeAction(String username, TimeSpan startTime, ModificationType modification, String channelId)
            : base(username, startTime)
        {
            this.modificationType = modification;
            this.channelId = channelId;
        }

        protected UserRadioChannelSubscribeAction(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = original_info.GetDeserializer(context, typeof(UserRadioChannelSubscribeAction));
            modificationType = (ModificationType)info.GetValue("UserRadioChannelSubscribeAction_modificationType", typeof(ModificationType));
            channelId = info.GetString("UserRadioChannelSubscribeAction_channelId");
        }

        public override void GetObjectData(SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            // Base fields are written first, then the modification type and channel id, which the
            // constructor above reads back in the same order.
            ISerializationInfo info = original_info.GetSerializer(context, typeof(UserRadioChannelSubscribeAction));
            info.AddValue("UserRadioChannelSubscribeAction_modificationType", modificationType);
            info.AddValue("UserRadioChannelSubscribeAction_channelId", channelId);
        }

        public ModificationType ModificationType
        {
            get { return modificationType; }
        }

        public string ChannelId
        {
            get { return channelId; }
        }

        /// <summary>
        /// Added maps to MarkingCorrect, Removed and Cleared both map to MarkingIncorrect, and
        /// Modified maps to UserVarUpdate. Any other value throws ArgumentOutOfRangeException, as
        /// in Synopsis.
        /// </summary>
        public override string IconNickname
        {
            get
            {
                switch (modificationType)
                {
                    case ModificationType.Added:
                        return TimelineIconIds.MarkingCorrect;
                    case ModificationType.Removed:
                        return TimelineIconIds.MarkingIncorrect;
                    case ModificationType.Cleared:
                        return TimelineIconIds.MarkingIncorrect;
                    case ModificationType.Modified:
                        return TimelineIconIds.UserVarUpdate;
                    default:
                        throw new ArgumentOutOfRangeException("unknown radio activity type");
                }
            }
        }

        /// <summary>
        /// Example: Added with channel "3" gives "Started listening to channel 3"; Cleared ignores
        /// the channel id.
        /// </summary>
        public override string Synopsis
        {
            get
            {
                switch (modificationType)
                {
                    case ModificationType.Added:
                        return String.Format("Started listening to channel {0}", channelId);
                    case ModificationType.Removed:
                        return String.Format("Stopped listening to channel {0}", channelId);
                    case ModificationType.Modified:
                        return String.Format("Switched to channel {0}", channelId);
                    case ModificationType.Cleared:
                        return "Stopped listening to all channels";
                    default:
                        throw new ArgumentOutOfRangeException("unknown radio activity type");
                }
            }
        }

        public override string DetailsText
        {
            // Details repeat the synopsis, so both throw for an unknown modification type.
            get { return Synopsis; }
        }
    }

    /// <summary>
    /// Tracks the time a user received an inject. 
    /// Used by delayed injects, which are only available after they are received by the user.
    /// </summary>
    [Serializable]
    public class UserReceivedDelayedInjectSubmission : UserSubmissionBase
    {
        /// <summary>
        /// Every received-inject entry is filed under this category.
        /// </summary>
        private const string INJECTS_CATEGORY = "Injects";

        private ScenarioEvent inject;

        /// <summary>
        /// The inject must be non-null here, because its UniqueItemId becomes the inherited
        /// groupGuid, giving this entry the same group value as the inject.
        /// </summary>
        public UserReceivedDelayedInjectSubmission(string username, TimeSpan injectReceiveTime, ScenarioEvent inject)
            : base(username, INJECTS_CATEGORY, injectReceiveTime)
        {
            this.inject = inject;
            this.groupGuid = inject.UniqueItemId;
        }

        protected UserReceivedDelayedInjectSubmission(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            ISerializationInfo info = original_info.GetDeserializer(context, typeof(UserPhoneCallAction));
            // Null is the fallback when no inject was stored, and the display properties below
            // handle that case.
            inject = (ScenarioEvent)info.GetValue("UserReceivedDelayedInjectSubmission_inject", typeof(ScenarioEvent), null);
        }

        public override void GetObjectData(SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = original_info.GetSerializer(context, typeof(UserPhoneCallAction));
            info.AddValue("UserReceivedDelayedInjectSubmission_inject", inject);
        }


        public ScenarioEvent Inject
        {
            get { return inject; }
            // Only this class can replace the inject.
            private set { inject = value; }
        }

        public override string IconNickname
        {
            get {
                // Each display property mirrors the inject when one is present. When it is null,
                // they fall back to the Info icon, "Received missing inject" and empty details.
                return inject != null ? inject.IconNickname : TimelineIconIds.Info;
            }
        }

        public override string Synopsis
        {
            get {
                return inject != null ? inject.Synopsis : "Received missing inject";
            }
        }

        public override string DetailsText
        {
            get {
                // Details come from the inject's Details property, not from its DetailsText.
                return inject != null ? inject.Details : "";
            }
        }
    }
}
