/*
 * Serializable exception with message and message-plus-inner constructors and a deserialization
 * constructor. There is no parameterless constructor, so callers must supply a message.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class TransferCancelledException : Exception
    {
        public TransferCancelledException(string message) : base(message) { }

        public TransferCancelledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected TransferCancelledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
