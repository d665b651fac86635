/*
 * Exception type that carries nothing beyond the base message and inner exception, so callers can
 * catch this one failure by its type.
 */
using System;
using System.Runtime.Serialization;


namespace R3.Avalanche.Cloud
{
    [Serializable]
    public class AgentCreationFailureSafeRetry : Exception
    {
        public AgentCreationFailureSafeRetry()
        {
        }

        public AgentCreationFailureSafeRetry(string message)
            : base(message)
        {
        }

        public AgentCreationFailureSafeRetry(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets binary serialization rebuild the exception when it crosses a process or domain
        /// boundary.
        /// </summary>
        protected AgentCreationFailureSafeRetry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
