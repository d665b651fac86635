using System;
using System.Runtime.Serialization;


namespace Obnotix.Account
{
    /// <summary>
    /// Reasons for login failure, to use in the exception object
    /// </summary>
    public enum SubscriptionAuthenticationFailureType
    {
        /// <summary>
        /// Values are numbered by position from 0, so inserting or reordering shifts the number of
        /// every later value.
        /// </summary>
        FailedLogin,
        AuthenticationServerUnreachable,
        AuthenticationServerUnexpectedResponse,
        SoldevanServerUnreachable,
        DeviceLockedByOtherSession,
        MultipleDeviceLockedOut,
        // custom error from the auth system
        DeviceSpecificFailure,
        // something else went wrong
        UnknownFailure,
        // for the cached subscription auth token
        NoCachedAuthenticationDetailsAvailable,
        /// <summary>
        /// Raised only by RefreshAuthentication, on a 400 whose error_description matches exactly.
        /// </summary>
        InvalidRefreshToken,
        TimestampExpired
    }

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
        /// Set explicitly because the enum default is FailedLogin (0).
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
        /// FailureType is not restored here, so after deserialization it reads as FailedLogin.
        /// </summary>
        protected SubscriptionAuthenticationFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
