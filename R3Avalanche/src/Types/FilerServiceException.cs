/*
 * A serializable ApplicationException subclass with the standard message, inner-exception and
 * deserialization constructors and no added data, so callers can catch this failure kind by type.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class FilerServiceException : ApplicationException
    {
        public FilerServiceException() { }
        public FilerServiceException(string message) : base(message) { }
        public FilerServiceException(string message, Exception inner) : base(message, inner) { }
        protected FilerServiceException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}
