/*
 * Declares read-only details of one radio transmission: channel, start time, session and category.
 */
using System;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    public interface IRadioTransmission
    {
        string ChannelId { get; }
        TimeSpan StartTime { get; }
        int SessionId { get; }
        string Category { get; }
    }
}
