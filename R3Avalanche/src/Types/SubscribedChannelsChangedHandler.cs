/*
 * Callback given the ids of the radio channels now subscribed.
 */
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public delegate void SubscribedChannelsChangedHandler(List<string> newRadioChannelIds);
}
