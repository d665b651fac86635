/*
 * Declares a WCF service contract for radio channel membership: listing channels and adding,
 * switching or removing subscribers per channel or across all channels.
 */
using System.ServiceModel;

namespace R3.Avalanche.Types
{
    [ServiceContract]
    public interface IRadioChannelManager
    {
        /// <summary>
        /// OperationContract sits on the getter, so WCF exposes reading Channels as a service
        /// operation.
        /// </summary>
        RadioChannelSummary[] Channels { [OperationContract] get; }

        [OperationContract]
        void SwitchSubscriber(string subscriber, string channelId);

        [OperationContract]
        void AddSubscriber(string subscriber, string channelId);

        [OperationContract]
        void RemoveSubscriber(string unsubscriber, string channelId);

        /// <summary>
        /// Removes one subscriber from every channel, while RemoveAllSubscribersFromAllChannels
        /// empties them all.
        /// </summary>
        [OperationContract]
        void RemoveSubscriberFromAllChannels(string unsubscriber);

        [OperationContract]
        string[] GetSubscribersForChannel(string channelId);

        [OperationContract]
        void RemoveAllSubscribersFromAllChannels();
    }
}
