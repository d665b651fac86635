using System.ServiceModel;

namespace R3.Avalanche.Types
{    
    //this interface adds ability to ping a service
    //and make sure it's still alive

    [ServiceContract]
    public interface IPingableService
    {
        /// <summary>
        /// One-way with no retries: a failed ping is not resent and no reply comes back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [RetryCount(0)]
        void PingService();
    }
}
