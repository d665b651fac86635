/*
 * A serializable Exception subclass with parameterless, message and serialization constructors. It
 * has no constructor that wraps an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Client {
    [Serializable]
    public class LockAcquisitionFailureException : Exception {
        public LockAcquisitionFailureException() {
        }

        public LockAcquisitionFailureException(string message) : base(message) {
        }

        public LockAcquisitionFailureException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
