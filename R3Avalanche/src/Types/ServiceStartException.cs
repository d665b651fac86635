/*
 * A serializable exception type with a message and an optional inner exception, telling start
 * failures apart by type.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class ServiceStartException : Exception
    {
        public ServiceStartException(string message) : base(message)
        {
        }

        public ServiceStartException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
