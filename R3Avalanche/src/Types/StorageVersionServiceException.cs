/*
 * Exception type for failures in the storage version service, with the usual message and
 * inner-exception constructors and the protected constructor that rebuilds it from serialized
 * data.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class StorageVersionServiceException : ApplicationException
    {
        public StorageVersionServiceException() { }
        public StorageVersionServiceException(string message) : base(message) { }
        public StorageVersionServiceException(string message, Exception inner) : base(message, inner) { }
        protected StorageVersionServiceException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
