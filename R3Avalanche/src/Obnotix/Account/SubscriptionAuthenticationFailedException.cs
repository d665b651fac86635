using System;
using System.Runtime.Serialization;


namespace Obnotix.Account
{
    /// <summary>
    /// Exception class from failed login attempt
    /// </summary>
    public class SubscriptionAuthenticationFailedException : Exception
    {
        /// <summary>
        /// Reason for login failure
        /// </summary>
        public SubscriptionAuthenticationFailureType FailureType { get; set; }

        /// <summary>
        /// Set explicitly because the enum default is AuthenticationServerUnreachable (0).
        /// </summary>
        public SubscriptionAuthenticationFailedException() : base()
        {
            FailureType = SubscriptionAuthenticationFailureType.UnknownFailure;
        }
        public SubscriptionAuthenticationFailedException(SubscriptionAuthenticationFailureType failureType) : base()
        {
            FailureType = failureType;
        }
        public SubscriptionAuthenticationFailedException(string message, SubscriptionAuthenticationFailureType failureType) : base(message)
        {
            FailureType = failureType;
        }
        public SubscriptionAuthenticationFailedException(string message, SubscriptionAuthenticationFailureType failureType, Exception innerException) : base(message, innerException)
        {
            FailureType = failureType;
        }
        /// <summary>
        /// FailureType is not restored here, so after deserialization it reads as AuthenticationServerUnreachable.
        /// </summary>
        protected SubscriptionAuthenticationFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
