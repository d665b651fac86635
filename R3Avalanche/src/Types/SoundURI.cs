/*
 * Immutable description of where a sound comes from: a source kind, a name or path, and an
 * encoding. Instances are made only through the static factories; all of them except
 * CreateResourceURI work out the encoding from the name's file extension and reject unknown
 * extensions. Encodings can be mapped on to the wider FileType enum, and equality and hashing use
 * all three fields. Custom serialization stores the fields under keys prefixed with the type name.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

using System.IO;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class SoundURI : ISerializable
    {
        private SoundUriType type;
        private string name;
        private SoundEncoding encoding;

        // private constructor - only way to get an instance of this type 
        // is by using the static methods below
        private SoundURI(SoundUriType type, string name, SoundEncoding encoding)
        {
            this.type = type;
            this.name = name;
            this.encoding = encoding;
        }
        
        /// <summary>
        /// Helper constructor for use when this object must be serialized
        /// </summary>
        /// <param name="original_info" />
        /// <param name="context" />
        protected SoundURI(SerializationInfo original_info, StreamingContext context)
        {
            // Reads the three keys written by GetObjectData; the enum values come back through
            // GetValue and a cast.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SoundURI));
            type = (SoundUriType)info.GetValue("SoundURI_type", typeof(SoundUriType));
            name = info.GetString("SoundURI_name");
            encoding = (SoundEncoding)info.GetValue("SoundURI_encoding", typeof(SoundEncoding));
        }

        /// <summary>
        /// Helper method for use when this object must be serialized
        /// </summary>
        /// <param name="original_info" />
        /// <param name="context" />
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // Virtual so a derived type can add data; the key names must match the deserializing
            // constructor above.
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SoundURI));
            info.AddValue("SoundURI_type", this.type);
            info.AddValue("SoundURI_name", this.name);
            info.AddValue("SoundURI_encoding", this.encoding);
        }

        /// <summary>
        /// Resources take the encoding from the caller, so the name needs no extension here, unlike
        /// the other factories, which throw on it.
        /// </summary>
        public static SoundURI CreateResourceURI(string sound_uri, SoundEncoding sound_encoding)
        {
            return new SoundURI(SoundUriType.Resource, sound_uri, sound_encoding);
        }

        public static SoundURI CreateContentURI(string sound_uri)
        {
            SoundEncoding encoding = extractEncodingFromURI(sound_uri);
            return new SoundURI(SoundUriType.Content, sound_uri, encoding);
        }

        public static SoundURI CreateDatabaseContentURI(string sound_uri)
        {
            SoundEncoding encoding = extractEncodingFromURI(sound_uri);
            return new SoundURI(SoundUriType.DatabaseContent, sound_uri, encoding);
        }

        public static SoundURI CreateSpeechURI(string sound_uri)
        {
            SoundEncoding encoding = extractEncodingFromURI(sound_uri);
            return new SoundURI(SoundUriType.Speech, sound_uri, encoding);
        }

        public static SoundURI CreateZipContentURI(string sound_uri)
        {
            SoundEncoding encoding = extractEncodingFromURI(sound_uri);
            return new SoundURI(SoundUriType.ZipContent, sound_uri, encoding);
        }

        public static SoundURI CreateFileURI(string sound_uri)
        {
            SoundEncoding encoding = extractEncodingFromURI(sound_uri);
            return new SoundURI(SoundUriType.File, sound_uri, encoding);
        }

        /// <summary>
        /// Extension match ignores case: "Intro.MP3" gives ".mp3", hence MP3. A name with no or an
        /// unlisted extension throws InvalidDataException naming both the URI and the extension.
        /// </summary>
        private static SoundEncoding extractEncodingFromURI(string sound_uri)
        {
            string extension = System.IO.Path.GetExtension(sound_uri).ToLower();

            switch (extension)
            {
                case ".mp3":
                    return SoundEncoding.MP3;

                case ".wav":
                    return SoundEncoding.WAV;

                case ".wma":
                    return SoundEncoding.WMA;

                case ".ogg":
                    return SoundEncoding.OGG;

                case ".avaudio":
                    return SoundEncoding.MixedAudio;

                default:
                    throw new InvalidDataException(string.Format("Sound uri \"{0}\" has invalid extension \"{1}\"", sound_uri, Path.GetExtension(sound_uri)));
            }
        }

        /// <summary>
        /// Covers each encoding that extractEncodingFromURI can produce; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static FileType ConvertFileTypeFromSoundEncoding(SoundEncoding encoding)
        {
            switch (encoding)
            {
                case SoundEncoding.MP3:
                    return FileType.MP3Audio;
                
                case SoundEncoding.WAV:
                    return FileType.WavAudio;
                
                case SoundEncoding.WMA:
                    return FileType.WMAAudio;

                case SoundEncoding.MixedAudio:
                    return FileType.AvAudio;

                case SoundEncoding.OGG:
                    return FileType.OggAudio;
                
                default:
                    throw new ArgumentOutOfRangeException("encoding");
            }
        }
        
        public SoundUriType Type
        {
            get { return type; }
        }

        public string Name
        {
            get { return name; }
        }

        public SoundEncoding Encoding
        {
            get { return encoding; }
        }

        public override string ToString()
        {
            return string.Format("{0}:{1} ({2})", type, name, encoding);
        }

        /// <summary>
        /// Typed overload used by the object overload; the name is compared by value and a null
        /// name equals only another null name.
        /// </summary>
        public bool Equals(SoundURI obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.type == type && Equals(obj.name, name) && Equals(obj.encoding, encoding);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so an instance of a derived class never equals a
            // plain SoundURI even with identical fields.
            if (obj.GetType() != typeof (SoundURI)) return false;
            return Equals((SoundURI) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications by 397 wrap on overflow instead of throwing,
            // whatever the project's overflow setting.
            unchecked
            {
                return ((type.GetHashCode()*397) ^ (name != null ? name.GetHashCode() : 0))*397 ^ encoding.GetHashCode();
            }
        }
    }
}
