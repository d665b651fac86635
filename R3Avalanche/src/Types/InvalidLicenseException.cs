/*
 * Exception with no state of its own. All four constructors pass straight to Exception, including
 * the protected one that rebuilds an instance from SerializationInfo during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException()
        { }

        public InvalidLicenseException(string message)
            : base(message)
        { }

        public InvalidLicenseException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected InvalidLicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
