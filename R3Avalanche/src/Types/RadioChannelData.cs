/*
 * Carries radio channel notifications. RadioChannelUpdate bundles a channel id, its status and its
 * subscriber ids into a struct. RadioChannelClaimChangeDetails records which party held a channel
 * before and after a claim change.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public struct RadioChannelUpdate
    {
        private string channelId;
        private ChannelStatus status;
        private string[] subscribers;

        public RadioChannelUpdate(string channelId, ChannelStatus status, string[] subscribers)
        {
            this.channelId = channelId;
            this.status = status;
            this.subscribers = subscribers;
        }

        public string ChannelId
        {
            get { return channelId; }
        }

        public ChannelStatus Status
        {
            get { return status; }
        }

        public string[] Subscribers
        {
            // Returns the stored array itself, so a caller's changes to it show through every copy
            // of the struct.
            get { return subscribers; }
        }
    }

    [Serializable]
    public class RadioChannelClaimChangeDetails
    {
        public string ChannelId { get; set; }
        public string WasClaimedBy { get; set; }
        public string NowClaimedBy { get; set; }
    }
}
