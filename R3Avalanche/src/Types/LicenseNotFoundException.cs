/*
 * Exception that adds no fields. Each constructor forwards to the matching Exception constructor,
 * and the protected SerializationInfo constructor lets a serialized instance be rebuilt.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class LicenseNotFoundException : Exception
    {
        public LicenseNotFoundException()
        { }

        public LicenseNotFoundException(string message)
            : base(message)
        { }

        public LicenseNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected LicenseNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
