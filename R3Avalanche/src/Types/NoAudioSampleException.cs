/*
 * A distinct exception type with the standard Exception constructors and no extra state, so
 * callers can catch this case by type. The protected constructor rebuilds it from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    public class NoAudioSampleException : Exception
    {
        public NoAudioSampleException()
        {
        }

        public NoAudioSampleException(string message) : base(message)
        {
        }

        public NoAudioSampleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected NoAudioSampleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
