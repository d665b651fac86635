/*
 * Wraps one audio file on disk so that it can travel inside serialized data: the path of a local
 * copy is held in cachedFile, and only the file type and the file's bytes are serialized. A clip
 * can be built from an existing file, from raw bytes written to a new temp file, or by
 * deserialization. On deserialization the bytes are written to a new temp file. Newer data stores
 * the bytes as a BigArray under "fileData"; older data stores a byte[] under "audioData". Dispose
 * deletes the local copy only when it is a temp file.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// A simple class used to embed audio clips with serializable data units.
	/// </summary>
    [Serializable]
    public class EmbeddedAudioClip : ISerializable, IDisposable
    {
        /// <summary>
        /// Requires the file to exist already; the file type is taken from the path's extension, so
        /// the extension must match the audio format.
        /// </summary>
        public EmbeddedAudioClip(string cachedFile)
        {
            if (!cachedFile.FileExists())
            {
                Devel.DebuggerBreak();
                throw new ArgumentException("cachedFile must exists.");
            }

            this.cachedFile = cachedFile;

            fileType = SimFileUtils.GetFileTypeFromExtension(Path.GetExtension(cachedFile));
        }

        public void Dispose()
        {
            // Files passed in through LoadFromFile are not temp files and are left in place;
            // copies made by CreateFromBytes or by deserialization pass this check.
            if (cachedFile.IsTempFile())
            {
                cachedFile.FileDelete();
            }
        }

	    #region ISerializable

        // when you deserialize into an audio clip, go ahead and cache it
        protected EmbeddedAudioClip(SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
	    {
	        // fileType must be read before fileData, because assigning fileData calls the setter,
	        // which uses fileType to choose the temp file's extension.
	        var info = Versioning.GetDeserializer(original_info, context, typeof (EmbeddedAudioClip));
	        fileType = info.GetValue<FileType>("fileType", FileType.Unknown);
	        // Assigning the property, not a field, writes the bytes to a new temp file and sets
	        // cachedFile; a null value clears cachedFile instead.
	        fileData = info.GetValue<BigArray<byte>>("fileData", null);

	        // load from older versions that stored data as a byte[]
	        // This will still deserizalize AudioData into byte[], not BigArray<byte>
	        if (fileData == null)
	        {
	            var data = info.GetValue<byte[]>("audioData");

	            if ( data == null )
		        {
	            	Devel.DebuggerBreak();
	            	throw new SerializationException("Failed to deserialize BigArray.");
		        } 
                
                // The legacy byte[] goes through the same temp-file naming as the BigArray path,
                // so both end up as a cached file with the right extension.
                cachedFile = getNewTempFile(fileType);
                File.WriteAllBytes(cachedFile, data);
                data = null;
	        }
	    }

	    public virtual void GetObjectData(SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // Only the type and the bytes are written; the bytes are read from cachedFile through
            // the fileData getter at this moment, so the file must still exist or null is stored.
            var info = Versioning.GetSerializer(original_info, context, typeof (EmbeddedAudioClip));
            info.AddValue("fileType", fileType);
	        info.AddValue("fileData", fileData);
        }
        #endregion ISerializable
        
        #region properties

	    /// <summary>
	    /// Not backed by a field: reading loads the whole cached file into memory each time, and
	    /// writing creates a new temp file rather than overwriting the current one.
	    /// </summary>
	    private BigArray<byte> fileData
	    {
		    get
		    {
			    if ( !FileUtils.FileExists( this.cachedFile ) )
				    return null;
				
			    return FileUtils.ReadAllBytesBig( this.cachedFile );
		    }
		    set
		    {
			    if ( value != null )
			    {
				    this.cachedFile = getNewTempFile( this.fileType );
				    FileUtils.WriteAllBytesBig( this.cachedFile, value );
			    }
                else
                {
					this.cachedFile = null;
                }
		    }
	    }

	    /// <summary>
	    /// Appends the type's extension to a fresh temp name; for a temp name T and extension wav,
	    /// the result is "T.wav".
	    /// </summary>
	    private static string getNewTempFile( FileType fileType )
	    {
	    	return string.Format( "{0}.{1}", FileUtils.GetTempFileName(), SimFileUtils.GetExtensionForFileType( fileType ) );
	    }

		public FileType FileType { get { return fileType; } }
		public string CachedFile { get { return cachedFile; } set { cachedFile = value; } }
        
        #endregion properties
        
        #region protected impl

        /// <summary>
        /// Excluded from serialization because a local path has no meaning on another machine; the
        /// deserializing constructor rebuilds it.
        /// </summary>
        [NonSerialized] private string cachedFile;
        private FileType fileType;

        #endregion

		#region public interface

		#region static convenience methods
		/// <summary>
		/// Loads an embedded audio clip from the specified file path.
		/// </summary>
		public static EmbeddedAudioClip LoadFromFile(string filePath)
		{	        
			return new EmbeddedAudioClip(filePath);
		}

		/// <summary>
		/// Creates a new embedded audio clip from an audio raw data.
		/// </summary>
		public static EmbeddedAudioClip CreateFromBytes(byte[] audioData, FileType fileType)
		{
		    // Despite its name, this holds the full temp file path; the bytes are written before
		    // the constructor runs, because the constructor demands that the file exist.
		    var extension = getNewTempFile(fileType);
		    File.WriteAllBytes(extension, audioData);
			return new EmbeddedAudioClip(extension);
		}

		#endregion static convenience methods

		#endregion public interface
	}
}
