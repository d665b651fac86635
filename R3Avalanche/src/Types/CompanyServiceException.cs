/*
 * A serializable exception derived from ApplicationException that adds no state of its own. Each
 * of its four constructors passes its arguments straight to the base, including the protected one
 * that the serializer calls when it rebuilds the exception from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class CompanyServiceException : ApplicationException
    {
        public CompanyServiceException()
            : base()
        {
        }

        public CompanyServiceException(string message)
            : base(message)
        {
        }

        public CompanyServiceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected CompanyServiceException(
            SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
