/*
 * Signals that login or refresh found no subscription time left, separate from authentication
 * failures. It carries only a message and an optional inner exception, through the four standard
 * exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Obnotix.Account
{
    public class SubscriptionAuthenticationExpiredException : Exception
    {
        public SubscriptionAuthenticationExpiredException() : base() { }
        public SubscriptionAuthenticationExpiredException(string message) : base(message) { }
        public SubscriptionAuthenticationExpiredException(string message, Exception innerException) : base(message, innerException) { }
        protected SubscriptionAuthenticationExpiredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
