/*
 * A ClientNetworkException subtype with the same three constructors, so any catch block for
 * ClientNetworkException also receives it.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Client {
    [Serializable]
    public class ClientNetworkEventHandlerNotFound : ClientNetworkException {
        public ClientNetworkEventHandlerNotFound(string message) : base(message) {
        }

        public ClientNetworkEventHandlerNotFound(string message, Exception innerException) : base(message, innerException) {
        }

        /// <summary>
        /// Passes serialized state through to the base class for rebuilding.
        /// </summary>
        public ClientNetworkEventHandlerNotFound(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
