/*
 * Event data for audio manager events, carrying the kind of event, a sound id, the sound's
 * SoundURI and a free-text message, all set in the constructor and all replaceable afterwards
 * through read-write properties.
 */
using System;

namespace R3.Avalanche.Types
{
    public class AudioManagerEventArgs:EventArgs
    {

        AudioManagerEventType type;
        string 	soundId;
        SoundURI	soundURI;
        string  message;
            
        /// <summary>
        /// Stores the arguments as given, without checks, so any of the references may be null and
        /// handlers must allow for that.
        /// </summary>
        public AudioManagerEventArgs(AudioManagerEventType type, string soundId,SoundURI	soundURI, string message)
        {
            this.type = type;
            this.soundId = soundId;
            this.soundURI = soundURI;
            this.message = message;
        }

        public AudioManagerEventType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string SoundId
        {
            get
            {
                return soundId;
            }
            set
            {
                soundId = value;
            }
        }

        public SoundURI SoundURI
        {
            get
            {
                return soundURI;
            }
            set
            {
                soundURI = value;
            }
        }

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }
    }
}
