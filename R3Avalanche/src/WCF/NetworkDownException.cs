using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A remote call could not reach the other side: the network or the service is down.
    /// </summary>
    [Serializable]
    public class NetworkDownException : Exception
    {
        public NetworkDownException() : base("The network or the remote service is down.")
        {
        }

        public NetworkDownException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
