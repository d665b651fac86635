/*
 * Declares fetching an IRadioChannelInfo by its channel identifier string.
 */
namespace R3.Avalanche.Types
{
    public interface IRadioChannelInfoLookup
    {
        IRadioChannelInfo GetChannelInfo(string channelId);
    }
}
