using System;
using System.ServiceModel;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// This interface has to be implemented by services that create connections
    /// in a way that will allow the service to be aware of the connections and to
    /// be able to control them
    /// </summary>

    [ServiceContract()]
    public interface IReconnectibleClient
    {
        //this property must return a value that is unique
        //to the client instance connecting to the service. It's fine to use
        //Guid.NewGuid() in the constructor for the client to ensure uniqueness
        string UniqueClientId { [OperationContract] get; }

        //this operation is invoked by the connected service once
        //the connection has been established. This lets the logic on the
        //client that established the connection to hook up whatever logic is needed
        //to enable the service that created the connection to later ask the
        //client to do something or to close the connection

        [OperationContract(IsOneWay = true)]
        void NotifyConnectedToService(Type serviceType);        
    }
}
