/*
 * A plain Exception subclass with message, message-and-cause and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Client {
    [Serializable]
    public class ClientInitialisationException : Exception {
        public ClientInitialisationException(string message) : base(message) {
        }

        public ClientInitialisationException(string message, Exception innerException) : base(message, innerException) {
        }

        /// <summary>
        /// The formatter calls this constructor to rebuild the exception during deserialization.
        /// </summary>
        public ClientInitialisationException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
