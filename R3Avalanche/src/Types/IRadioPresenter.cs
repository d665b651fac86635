/*
 * Declares radio user actions: switching, subscribing and unsubscribing channels, starting and
 * stopping transmission, pausing, receiving fake transmissions, and getting and setting channel
 * subscriber lists.
 */
using System.Collections.Generic;
using System.ComponentModel;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    public interface IRadioPresenter
    {
        /// <summary>
        /// Write-only: the presenter is handed its ISynchronizeInvoke and exposes no getter for it.
        /// </summary>
        ISynchronizeInvoke GuiInvokeSyncObject { set; }

        void SwitchToChannel(string channelId);
        void SubscribeToChannel(string channelId);
        void UnsubscribeFromChannel(string channelId);
        void UnsubscribeFromAllChannels();


        void StartTransmitting(string channelId);
        /// <summary>
        /// Takes no channel id, unlike StartTransmitting; only a forced-exit flag is passed.
        /// </summary>
        void StopTransmitting(bool isForcedExit);
        
        List<ICommunicationContact> GetSubscribers(string channelId);
        void SetSubscribers(string channelId, List<ICommunicationContact> channelSubscribers);

        void Pause();
        void Unpause();
        void ReceiveFakeRadioTransmission(RadioInjectContents radioInjectContents, string contentId);

    }
}
