/*
 * Numbers file formats with explicit values that do not follow the order of declaration.
 */
namespace R3.Avalanche.Types
{
    /// <summary>
    /// The format of a file
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Unknown is 255 rather than 0, so an unset or default FileType reads as MP3Audio.
        /// </summary>
        Unknown = 255,
        MP3Audio = 0,
        MPEGVideo = 1,
        WMAAudio = 2,
        WMVVideo = 3,
        MP4Video = 4,
        GSMPhoneCall = 5,
        /// <summary>
        /// SpeexAudio is 9, though it is declared before JPEGImage (7) and GIFImage (8).
        /// </summary>
        SpeexAudio = 9,
        JPEGImage = 7,
        GIFImage = 8,
        External = 10,
        Xml = 11,
        Text = 12,
        Raw = 13,
        SlideShow = 14,
        WavAudio = 15,
        PCMAudio = 16,
        ConversationPlan = 17,
        BMPImage = 18,
        AvAudio = 19,
        PNGImage = 20,
        AvMedia = 21,
        AVIVideo = 22,
        MP2Video = 23,
        GeneralVideo = 24,
        WhiteboardVideo = 25,
        FlvVideo = 26,
        OggAudio = 27,
        Notifications = 28
    }
}
