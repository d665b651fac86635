/*
 * Static helpers for content files: building and matching content IDs for inject-specific content,
 * mapping between content types, file types, extensions and display strings, detecting image types
 * from leading bytes, building deferred-data paths and random temp files, producing file dialog
 * filters and file details, and resolving apps by name and menu name. Extension and filename
 * mappings are delegated to FileTypeUtils. The content ID builder and the matcher share one
 * format, so changing GenerateContentIDForInjectSpecificContent changes what
 * DoesContentIdBelongToCurrentInjectVersion accepts. GetFileTypesForContentType is the one table
 * behind the content-type checks and reverse lookups.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using log4net;
using R3.Avalanche.Plugin;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public static class SimFileUtils
    {
	    /// <summary>
	    /// Equals 20 * 1024 * 1024 bytes.
	    /// </summary>
	    public const long MAXIMUM_FILE_SIZE = 20971520;		// 20 MB
	    /// <summary>
	    /// IsInjectSpecificContent compares a file's Category against this with exact,
	    /// case-sensitive string equality.
	    /// </summary>
	    public const string INJECT_CONTENT_CATEGORY = "_injects";

        public static bool IsInjectSpecificContent(IFileDetails file)
        {
            return file.Category == INJECT_CONTENT_CATEGORY;
        }

        /// <summary>
        /// Builds the prefix with an empty field name and no extension, e.g. owner "abc", version 3
        /// gives "abc_3_", and accepts any ID containing that text anywhere, so "abc_3_Photo"
        /// matches while "abc_4_Photo" does not.
        /// </summary>
        public static bool DoesContentIdBelongToCurrentInjectVersion(string content_id, string ownerUniqueId, int ownerVersion)
        {
            return content_id.Contains(GenerateContentIDForInjectSpecificContent(ownerUniqueId, ownerVersion, "", default(FileType?)));
        }

        /// <summary>
        /// Format is owner_version_field, followed by the FileTypeUtils extension when a file type
        /// is given; a null field name is treated as empty so the trailing underscore is always
        /// present, e.g. ("abc", 3, null, null) gives "abc_3_".
        /// </summary>
        public static string GenerateContentIDForInjectSpecificContent(string ownerUniqueId, int ownerVersion, string contentFieldName, FileType? fileType)
        {
            contentFieldName = contentFieldName ?? "";
            var content_id = string.Format("{0}_{1}_{2}", ownerUniqueId, ownerVersion, contentFieldName);
            if (fileType != null)
            {
                return string.Format("{0}{1}", content_id, GetExtensionForFileType(fileType.Value));
            }
            return content_id;
        }

        /// <summary>
        /// Reads the decimal digits at the end of the Id's file name, ignoring the extension, from
        /// right to left with rising powers of ten; e.g. "clip_042.png" becomes "clip_042", then
        /// 2*1 + 4*10 + 0*100 = 42. A name that does not end in a digit returns 0.
        /// </summary>
        public static int GetIdAtEndOfFileName(IFileDetails details)
        {
            var filename = Path.GetFileNameWithoutExtension(details.Id);
            var id = 0;
            var numDigits = filename.Length;
            var powersOfTen = 0.0;
            for (int i = numDigits - 1; i >= 0; i--)
            {
                var c = filename[i];
                if (!char.IsDigit(c))
                    break;
                id += int.Parse(c.ToString())*(int) Math.Pow(10, powersOfTen);
                powersOfTen++;
            }
            return id;
        }

        /// <summary>
        /// MP3Audio, WMAAudio and AvAudio appear under both Audio and PhoneContent, and
        /// ConversationPlan under both PhoneContent and ConversationPlan; any other content type
        /// gets null.
        /// </summary>
        public static FileType[] GetFileTypesForContentType(ContentType contentType)
        {
            switch ( contentType )
            {
                case ContentType.Audio:
                    return new[] { FileType.MP3Audio, FileType.WMAAudio, FileType.AvAudio, FileType.WavAudio, FileType.OggAudio };
                case ContentType.Video:
                    return new[] { FileType.MPEGVideo, FileType.MP4Video, FileType.WMVVideo, FileType.SlideShow, FileType.AvMedia, FileType.AVIVideo };
                case ContentType.Image:
                    return new[] { FileType.JPEGImage, FileType.GIFImage, FileType.BMPImage, FileType.PNGImage };
                case ContentType.PhoneContent:
                    return new[] { FileType.ConversationPlan, FileType.MP3Audio, FileType.WMAAudio, FileType.AvAudio };
                case ContentType.ConversationPlan:
                    return new[] { FileType.ConversationPlan };
                default:
                    return null;
            }
        }

        /// <summary>
        /// The list goes straight into Array.IndexOf, which throws ArgumentNullException when
        /// GetFileTypesForContentType returns null for an unlisted content type.
        /// </summary>
        public static bool IsFileOfContentType( FileType fileType, ContentType contentType )
        {
            return Array.IndexOf( GetFileTypesForContentType( contentType ), fileType ) >= 0;
        }

        public static string GetExtensionForFileType(FileType type)
        {
	        return FileTypeUtils.GetExtensionForFileType(type);
        }

        /// <summary>
        /// Each supported FileType has its own case; any other value, such as FileType.Unknown,
        /// leaves the switch and throws NotImplementedException, so a new FileType needs a case
        /// here.
        /// </summary>
        public static string GetUserReadableStringForFileType(FileType type)
        {
	        switch (type)
	        {
	        	case FileType.GSMPhoneCall:
	        		return "GSM Audio";
	        	case FileType.PCMAudio:
	        		return "PCM Audio";
	        	case FileType.MP3Audio:
	        		return "MP3 Audio";
	        	case FileType.MP4Video:
	        		return "MP4 Video";
	        	case FileType.MPEGVideo:
	        		return "MPEG1 Video";
				case FileType.WMAAudio:
	        		return "Windows Media Audio";
	        	case FileType.WMVVideo:
	        		return "Windows Media Video";
	        	case FileType.JPEGImage:
	        		return "JPEG Image";
	        	case FileType.PNGImage:
	        		return "PNG Image";
	        	case FileType.GIFImage:
	        		return "GIF Image";
	        	case FileType.SpeexAudio:
	        		return "Speex Audio";
	        	case FileType.SlideShow:
	        		return "Slideshow";
	        	case FileType.ConversationPlan:
	        		return "Interactive Conversation Plan";
                case FileType.BMPImage:
                    return "BMP Image";
                case FileType.AvMedia:
                    return "Avalanche Media";
                case FileType.AvAudio:
                    return "Avalanche Audio";
                case FileType.WavAudio:
                    return "WAV Audio";
                case FileType.OggAudio:
                    return "OGG Audio";
                case FileType.AVIVideo:
                    return "AVI Video";
	        }
	        throw new NotImplementedException(string.Format("Can't get user readable string for file type {0}", type));
        }

        public static FileType GetFileTypeFromFilename(string filename)
        {
	        return FileTypeUtils.GetFileTypeFromFilename(filename);
        }

        public static FileType GetFileTypeFromExtension(string extension)
        {
	        return FileTypeUtils.GetFileTypeFromExtension(extension);
        }

	    /// <summary>
	    /// Checks only the five content types that have file type lists, so a type shared between
	    /// lists yields several results, e.g. MP3Audio gives Audio and PhoneContent, and a type in
	    /// no list gives an empty set.
	    /// </summary>
	    public static ICollection< ContentType > GetContentTypesForFileType( FileType fileType )
        {
            var match = new HashSet<ContentType>();
            foreach( var contentType in new[] { ContentType.Audio, ContentType.Video, ContentType.Image, ContentType.PhoneContent, ContentType.ConversationPlan } )
            {
                var supportedTypes = GetFileTypesForContentType( contentType );
                if ( Array.IndexOf(supportedTypes, fileType) >= 0 )
                {
                    match.Add(contentType);
                }
            }
            return match;
        }

        /// <summary>
        /// Recognises only the four image formats by their standard leading signature bytes, tested
        /// in this order; anything else, audio and video data included, returns FileType.Unknown.
        /// </summary>
        public static FileType GetFileTypeFromData(byte[] file_data)
        {
            if (FirstBytesEqual(file_data, "\xFF\xD8"))
                return FileType.JPEGImage;
            if (FirstBytesEqual(file_data, "GIF"))
                return FileType.GIFImage;
            if (FirstBytesEqual(file_data, "BM"))
                return FileType.BMPImage;
            // Note that this method just handles Images.
            if (FirstBytesEqual(file_data, "\x89PNG\r\n\x1a\n"))
                return FileType.PNGImage;
            
            return FileType.Unknown;

        }

        // Used to deduce Image types from bytes
        private static bool FirstBytesEqual(byte[] file_data, string known_header)
        {
            // Each header character is cast to a byte before comparing, so headers may only hold
            // characters up to 0xFF; data shorter than the header never matches.
            if (file_data.Length < known_header.Length)
                return false;

            for (int i = 0; i < known_header.Length; ++i)
                if ((byte) known_header[i] != file_data[i])
                    return false;
            
            return true;
        }

	    /// <summary>
	    /// Joins login, "Sessions", the session number, source, category and deferredDataId plus
	    /// extension through FileUtils.JoinPath, then passes the joined path to
	    /// FileUtils.AssertSafePath before returning it.
	    /// </summary>
	    public static string GenerateContentIdForDeferredData( string login, int sessionId, string sourceId, string category, string deferredDataId, FileType fileType )
        {
	        var inj = FileUtils.JoinPath(login, "Sessions", sessionId.ToString(), sourceId, category, deferredDataId + GetExtensionForFileType(fileType));
	        FileUtils.AssertSafePath(inj);
	        return inj;
	    }

	    /// <summary>
	    /// Draws random numeric names inside path until one does not exist, then creates it with
	    /// FileMode.CreateNew and returns the open stream, which the caller must dispose; outfile
	    /// receives the chosen full path. The seed is the current tick count truncated to int. If
	    /// another process creates the same name between the existence check and the open,
	    /// CreateNew throws IOException rather than overwriting.
	    /// </summary>
	    public static FileStream GenerateRandomTempFileName(string path, FileType fileType, out string outfile )
        {
            var extension = GetExtensionForFileType(fileType);
            var random = new Random((int)DateTime.UtcNow.Ticks);

 			// An extension without a leading dot gets one, e.g. "mp3" becomes ".mp3", so names
 			// come out as digits followed by ".mp3".
 			if (!extension.StartsWith("."))
            {
                extension = string.Format(".{0}", extension);
            }

			              
            do //get random filename
            {
                outfile = FileUtils.SanitisePath(path,
                                     random.Next() + extension);
            } while (File.Exists(outfile));
            
            return File.Open(outfile, FileMode.CreateNew);
        }

        /// <summary>
        /// Returns filters as description|pattern pairs in the Windows file dialog format, patterns
        /// separated by semicolons, each ending with an All files pair; any content type other than
        /// the five handled throws ArgumentException.
        /// </summary>
        public static string GetFileDialogFilterForContentType( ContentType contentType )
        {
            var basicMask = "|All files (*.*)|*.*";
            switch ( contentType )
            {
                case ContentType.ConversationPlan:
                    return "Conversation Plan Files (*.cplan)|*.cplan" + basicMask;

                case ContentType.PhoneContent:
                    return "All Conversation Files (*.mp3;*.wma;*.cplan;*.avaudio)|*.mp3;*.wma;*.cplan;*.avaudio|MP3 Audio Files (*.mp3)|*.mp3|Windows Media Audio Files (*.wma)|*.wma|Conversation Plan Files (*.cplan)|*.cplan|Avalanche Audio (*.avaudio)|*.avaudio" + basicMask;

                case ContentType.Audio:
	                return "All Audio Files (*.mp3;*.wma;*.wav;*.avaudio)|*.mp3;*.wma;*.wav;*.avaudio|MP3 Audio Files (*.mp3)|*.mp3|Windows Media Audio Files (*.wma)|*.wma|Windows Audio Files (*.wav)|*.wav" +
							   "|Avalanche Audio (*.avaudio)|*.avaudio" + basicMask;

                case ContentType.Video:
                    return "All Video Files |*.avi;*.mpg;*.mpeg;*.mp2;*.wmv;*.mp4;*.mov;*.flv;*.ogg;*.ogv;*.m4v;*.rmvb;*.mkv;*.ogm;*.h264;*.divx;*.vp6;*.webm;*.slideshow;*.avmedia" +
                           "|MPEG-1 Video Files (*.mpg;*.mpeg)|*.mpg;*.mpeg" +
                           "|MPEG2 Video Files (*.mpg;*.mp2)|*.mpg;*.mp2" +
                           "|MPEG-4 Video Files (*.mp4)|*.mp4" +
                           "|Windows Media Video Files (*.wmv)|*.wmv" +
                           "|Windows Video Files (*.avi)|*.avi" +
                           "|Quicktime Files (*.mov)|*.mov" +
                           "|Avalanche Slide Show (*.slideshow)|*.slideshow" +
                           "|Avalanche Video Project (*.avmedia)|*.avmedia" + basicMask;

                case ContentType.Image:
                    return "All Image Files (*.jpg;*.jpeg;*.gif;*.bmp;*.png)|*.jpg;*.jpeg;*.gif;*.bmp;*.png|JPEG Image Files (*.jpg;*.jpeg)|*.jpg;*.jpeg|GIF Image Files (*.gif)|*.gif|BMP Image Files (*.bmp)|*.bmp|PNG Image Files (*.png)|*.png" + basicMask;

                default:
                    throw new ArgumentException("Unknown content type " + contentType);
             }
        }
        
		/// <summary>
        /// Takes a file path, creates an SimCommon.IFileDetails object from it and returns it as an FileDetailsInfo.
        /// The data is put into a FileDetailsInfo instead of a basic FileDetails to allow us to populate data from
        /// the network.
        /// </summary>
        /// <param name="contentId">If this is set it will override displaying the file path/name in the IFileDetails.</param>
        /// <param name="filePath">The path for which the returned file details is based on.</param>
        /// <returns></returns>
        public static FileDetailsInfo GetFileDetailsInfoFromFile(string contentId, string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            string id = contentId;

            // A null or empty contentId falls back to the file's name with its extension.
            if (string.IsNullOrEmpty(id))
            {
                id = fileInfo.Name;
            }

            // Generate the file digest to verify the integrity of the file once it gets
            // sent to the server.
            var MD5Hash = FileUtils.CalculateMD5Hash(filePath);

            return new FileDetailsInfo(
                id,
                string.Empty,
                "General",
                File.GetLastWriteTime(filePath),
                GetFileTypeFromFilename(filePath),
                0.0f,
                fileInfo.Length,
                MD5Hash);
        }

        /// <summary>
        /// With a preferred menu name, first looks for an exact app and menu match and, only when
        /// that yields null, searches again on app name alone, so found_index comes from whichever
        /// search produced the result; without a menu name only the app name is compared.
        /// </summary>
        public static AppDetails GetAppDetails(IEnumerable<AppDetails> clients, string appName, string preferredMenuName, out int found_index)
        {
            if (string.IsNullOrEmpty(preferredMenuName))
            {
                return StructureUtils.FindFirst(clients, client => client.AppName == appName, out found_index);
            }
            else
            {
                var result = StructureUtils.FindFirst(clients, client => client.AppName == appName && client.AppMenuName == preferredMenuName, out found_index);
                if (result != null)
                    return result;
                return StructureUtils.FindFirst(clients, client => client.AppName == appName, out found_index); 
            }
        }

        /// <summary>
        /// Returns the app name alone when the menu name is empty or equal to it, otherwise "menu
        /// (app)", e.g. ("Editor", "Tools") gives "Tools (Editor)".
        /// </summary>
        public static string GetFriendlyName(string app_name, string menu_name)
        {
            if (string.IsNullOrEmpty(menu_name))
                return app_name;

            if (app_name == menu_name)
                return app_name;

            return string.Format("{0} ({1})", menu_name, app_name);
        }
    }
}
