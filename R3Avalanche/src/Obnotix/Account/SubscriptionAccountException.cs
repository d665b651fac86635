/*
 * Exception for account-service failures whose FailureType tells callers why the lookup failed,
 * such as an unreachable service or an unexpected response. The message and inner exception are
 * optional.
 */
namespace Obnotix.Account {

    using System;
    using System.Runtime.Serialization;

    public class SubscriptionAccountException : Exception {

        public SubscriptionAccountFailureType FailureType { get; set; }

        public SubscriptionAccountException(string message, SubscriptionAccountFailureType failureType) : base(message) {

            FailureType = failureType;
        }

        public SubscriptionAccountException(string message, SubscriptionAccountFailureType failureType, Exception innerException) : base(message, innerException) {

            FailureType = failureType;
        }

        /// <summary>
        /// Without a message, the base Exception supplies its default text.
        /// </summary>
        public SubscriptionAccountException(SubscriptionAccountFailureType failureType) {
            FailureType = failureType;
        }

        protected SubscriptionAccountException(SerializationInfo info, StreamingContext context) : base(info, context) {

        }
    }
}
