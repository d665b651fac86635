/*
 * A serializable Exception subclass that serves as the base of ClientNetworkEventHandlerNotFound.
 * It offers message, message-and-cause and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Client {
    [Serializable]
    public class ClientNetworkException : Exception {
        public ClientNetworkException(string message) : base(message) {
        }

        public ClientNetworkException(string message, Exception innerException) : base(message, innerException) {
        }

        public ClientNetworkException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
