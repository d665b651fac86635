using System.ServiceModel;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The base of every service contract that the server publishes with a callback channel.
    /// </summary>
    [ServiceContract]
    public interface IAvalancheDuplexServiceWcf
    {
    }
}
