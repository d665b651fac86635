/*
 * Records one radio transmission by a user on a given channel, passing start time, duration and
 * the attached content id to the base. The channel id is the only extra state. GetObjectData
 * writes it after the base fields, and the serialization constructor reads it back under the same
 * key. It is appended to both the synopsis and the details text.
 */
using System;
using System.Linq;
using System.Text;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class RadioTransmissionSubmission : UserSubmissionWithAttachmentBase
    {
        private String channelId;
        

        public RadioTransmissionSubmission(string username, string category, String channelId, TimeSpan startTime, TimeSpan duration, String contentId)
            : base(username, category, startTime, duration, contentId)
        {
            this.channelId = channelId;
        }

        protected RadioTransmissionSubmission(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key text must stay identical to the one written in GetObjectData; renaming
            // either side breaks reading stored submissions.
            channelId = info.GetString("PhoneCallSubmission_channelId");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("PhoneCallSubmission_channelId", channelId);
        }

        public override string IconNickname
        {
            get { return TimelineIconIds.UserRadioTransmit; }
        }
      
        public String ChannelId
        {
            get { return channelId; }
        }

        public override string Synopsis
        {
            get { return String.Format("{0} from {1} on channel {2}",this.Category, this.Username, this.channelId); }
        }

        public override string DetailsText
        {
            get { return String.Format("{0} from {1} on channel {2}", this.Category, this.Username, this.channelId); }
        }     
    }
}
