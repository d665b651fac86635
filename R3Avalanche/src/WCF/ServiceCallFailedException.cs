using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Thrown by the retrying proxies once a service call has failed for good; Reason tells a missing
    /// service from a network failure.
    /// </summary>
    [Serializable]
    public class ServiceCallFailedException : Exception
    {
        public ServiceCallFailureReason Reason { get; set; }

        public ServiceCallFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
