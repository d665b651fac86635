/*
 * Translates between FileType values and file extensions in two separate switches that have to be
 * kept in step. The mapping is not a round trip: several extensions share one type, and the types
 * that are reached only from those aliases, such as GeneralVideo, have no extension to give back.
 */
using System;
using System.IO;
using R3.Avalanche.Types;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Maps file extensions to FileType and back. Extensions are returned with their leading dot,
    /// and accepted with or without it, in any case.
    /// </summary>
    public static class FileTypeUtils
    {
        /// <summary>
        /// Each listed type returns one canonical extension. A type with no case here, including
        /// GeneralVideo and Unknown, throws NotImplementedException, so code handling unrecognised
        /// files cannot ask for their extension.
        /// </summary>
        public static string GetExtensionForFileType(FileType type)
        {
            switch (type)
            {
                case FileType.MP3Audio: return ".mp3";
                case FileType.MPEGVideo: return ".mpg";
                case FileType.WMAAudio: return ".wma";
                case FileType.WMVVideo: return ".wmv";
                case FileType.MP4Video: return ".mp4";
                case FileType.GSMPhoneCall: return ".gsm";
                case FileType.SpeexAudio: return ".spx";
                case FileType.JPEGImage: return ".jpg";
                case FileType.GIFImage: return ".gif";
                case FileType.Xml: return ".xml";
                case FileType.Text: return ".txt";
                case FileType.Raw: return ".raw";
                case FileType.SlideShow: return ".slideshow";
                case FileType.WavAudio: return ".wav";
                case FileType.PCMAudio: return ".pcm";
                case FileType.ConversationPlan: return ".cplan";
                case FileType.BMPImage: return ".bmp";
                case FileType.AvAudio: return ".avaudio";
                case FileType.PNGImage: return ".png";
                case FileType.AvMedia: return ".avmedia";
                case FileType.AVIVideo: return ".avi";
                case FileType.MP2Video: return ".mp2";
                case FileType.FlvVideo: return ".flv";
                case FileType.OggAudio: return ".ogg";
            }
            throw new NotImplementedException(string.Format("No extension for file type {0}", type));
        }

        public static FileType GetFileTypeFromFilename(string filename)
        {
            // Path.GetExtension returns the last dot and what follows, so "clip.backup.MP4" gives
            // ".MP4" and then MP4Video; a name without an extension gives an empty string and so
            // Unknown.
            return GetFileTypeFromExtension(Path.GetExtension(filename));
        }

        /// <summary>
        /// Unknown for an extension that no FileType has.
        /// </summary>
        public static FileType GetFileTypeFromExtension(string extension)
        {
            // Null, any leading dots and upper case all reduce to one key: null, "" and "." become
            // "" and fall through to Unknown, while "JPG" and ".jpeg" both reach JPEGImage.
            switch ((extension ?? "").TrimStart('.').ToLowerInvariant())
            {
                case "mp3": return FileType.MP3Audio;
                // Aliases map back to one extension: mpeg comes out as .mpg, m4v as .mp4 and jpeg
                // as .jpg, so renaming through GetExtensionForFileType can change a file's
                // extension.
                case "mpg":
                case "mpeg": return FileType.MPEGVideo;
                case "wma": return FileType.WMAAudio;
                case "wmv": return FileType.WMVVideo;
                case "mp4":
                case "m4v": return FileType.MP4Video;
                case "gsm": return FileType.GSMPhoneCall;
                case "spx": return FileType.SpeexAudio;
                case "jpg":
                case "jpeg": return FileType.JPEGImage;
                case "gif": return FileType.GIFImage;
                case "xml": return FileType.Xml;
                case "txt": return FileType.Text;
                case "raw": return FileType.Raw;
                case "slideshow": return FileType.SlideShow;
                case "wav": return FileType.WavAudio;
                case "pcm": return FileType.PCMAudio;
                case "cplan": return FileType.ConversationPlan;
                case "bmp": return FileType.BMPImage;
                case "avaudio": return FileType.AvAudio;
                case "png": return FileType.PNGImage;
                case "avmedia": return FileType.AvMedia;
                case "avi": return FileType.AVIVideo;
                case "mp2": return FileType.MP2Video;
                case "flv": return FileType.FlvVideo;
                case "ogg": return FileType.OggAudio;
                // These container and codec extensions all fold into GeneralVideo, which keeps no
                // record of which one it came from.
                case "mkv":
                case "mov":
                case "webm":
                case "divx":
                case "ogv":
                case "ogm":
                case "rmvb":
                case "h264":
                case "vp6": return FileType.GeneralVideo;
            }
            // Any extension not listed ends here, so a new FileType needs a case in both switches.
            return FileType.Unknown;
        }
    }
}
