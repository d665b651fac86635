using System.ServiceModel;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Duplex, with IReconnectibleClient as callback. Connect and Disconnect are one-way with no
    /// retries, so service faults never reach the caller.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IReconnectibleClient))]
    public interface IReconnectibleService
    {
        //called when a managed connection is initially established
        [OperationContract(IsOneWay = true)]
        [RetryCount(0)]
        void Connect(string clientId);

        //called when a managed connection is being disconnected
        [OperationContract(IsOneWay = true)]
        [RetryCount(0)]
        void Disconnect(string clientId);

    }
}
