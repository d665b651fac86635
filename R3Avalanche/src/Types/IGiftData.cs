using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A component that sends informs other people about gifts (to be) received in lieu of audio recordings
    /// </summary>
    public interface IGiftData : ICloneable
    {
        /// <summary>
        /// Only To and SessionTime can be set; the other values are fixed once the gift exists.
        /// </summary>
        string To { get; set; }
        string From { get; }
        bool FromRealPerson { get; }
        string DisplayLine { get; }
        /// <summary>
        /// Three synopsis lengths, so each view can choose how much text to show.
        /// </summary>
        string Synopsis { get; }
        string ShortSynopsis { get; }
        string LongSynopsis { get;  }
        string DetailsText { get; }
        TimeSpan SessionTime { get; set; }

    }
}
