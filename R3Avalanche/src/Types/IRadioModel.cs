/*
 * Declares client-side radio state: channels and their ids, subscribed channels, transmit state
 * and current transmission, enabled and closing flags, pending fake transmissions and per-channel
 * subscriber lists. It extends IRadioChannelInfoLookup, so the same object also resolves channel
 * ids to channel info. Initialise takes the own contact, the channel summaries and the client-side
 * simulation model, and events report interaction, subscription, transmitting and channel claim
 * changes.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Client;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
    public interface IRadioModel : IRadioChannelInfoLookup 
    {
        /// <summary>
        /// SyncRoot is a plain object to lock on; the List and Queue members are not thread-safe by
        /// themselves, so shared access needs such a lock.
        /// </summary>
        object SyncRoot { get; }

        ICommunicationContact Me { get; }
        List<IRadioChannelInfo> Channels { get; }
        List<string> ChannelIds { get; }
        List<string> SubscribedChannelIds { get; }
        bool IsTransmitting { get; }
        RadioTransmitState TransmitState { get; set; }
        IRadioTransmission CurrentTransmission { get; set; }
        bool Enabled { get; set; }
        bool Closing { get; set; }
        Queue<FakeRadioTransmission> PendingFakeRadioTransmissions { get; }
        IAudioConferencingManager AudioConferencingManager { get; }

        void Initialise(ICommunicationContact contact, IList<RadioChannelSummary> radioChannels, IClientSideSimulationModel currentSimulation);

        List<ICommunicationContact> GetSubscribers(string channelId);

        event Action<bool, bool> OnInteractionStateChanged; // isEnabled, isInteractive
        event SubscribedChannelsChangedHandler OnSubscribedChannelsChanged;
        event TransmittingChangedHandler OnTransmittingChanged;

        /// <summary>
        /// Sets the subscriber list for one channel id, the same shape that GetSubscribers returns.
        /// </summary>
        void SetSubscribers(string channelId, List<ICommunicationContact> channelSubscribers);

        event Action<RadioChannelClaimChangeDetails> OnChannelClaimChanged;
        /// <summary>
        /// Takes the same RadioChannelClaimChangeDetails type that OnChannelClaimChanged delivers,
        /// while the two methods below take no details at all.
        /// </summary>
        void NotifyChannelClaimChanged(RadioChannelClaimChangeDetails change);
        void NotifySingleChannelClaimedBySomeoneElse();
        void NotifySingleChannelReleasedBySomeoneElse();
    }
}
