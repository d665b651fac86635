/*
 * Exception that tags its message with a LicenceExceptionTypes value. Every constructor except the
 * serialization one chains to the three-argument form, so a missing type defaults to General and a
 * missing inner exception is null.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class LicenseProblemException : Exception, ISerializable
    {
        private LicenceExceptionTypes licenceExceptionType;

        public LicenceExceptionTypes LicenceExceptionType
        {
            get { return licenceExceptionType; }
        }

        public LicenseProblemException(string message) : this(message, LicenceExceptionTypes.General)
        {
        }

        public LicenseProblemException(string message, LicenceExceptionTypes licenceExceptionType) : this(message, licenceExceptionType, null)
        {
        }

        public LicenseProblemException(string message, Exception internalException)
            : this(message, LicenceExceptionTypes.General, internalException)
        {
        }

        public LicenseProblemException(string message, LicenceExceptionTypes licenceExceptionType, Exception internalException) : base(message, internalException)
        {
            this.licenceExceptionType = licenceExceptionType;
        }

        /// <summary>
        /// This only calls the base constructor, so after deserialization licenceExceptionType
        /// holds the enum's default value rather than the value it was thrown with.
        /// </summary>
        public LicenseProblemException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    }
}
