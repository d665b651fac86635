namespace R3.Avalanche.Types
{
    /// <summary>
    /// Units are noted beside each property; Ratio is a plain number, for example 4 for 4:1
    /// compression.
    /// </summary>
    public interface IDMOAudioCompressor
    {
        float Gain { get; set; }    // in dB
        float Attack { get; set; }  // in ms
        float Release { get; set; } // in ms
        float Threshold { get; set; } // in dB
        float Ratio { get; set; } // no units
        float Predelay { get; set; } // unused for software compressors
    }
}
