using System.ServiceModel;

namespace R3.Avalanche.Types
{
    // The duplex contracts that the server publishes: each service contract with the listener
    // that its clients hand in as callback.

    [ServiceContract(CallbackContract = typeof(IScenariosServiceListener))]
    public interface IScenarioServiceWCFDuplex : IScenarioServiceWCF
    {
    }

    [ServiceContract(CallbackContract = typeof(ISessionServiceListener))]
    public interface ISessionServiceWCFDuplex : ISessionServiceWCF
    {
    }

    [ServiceContract(CallbackContract = typeof(IUserServiceListener))]
    public interface IUserServiceWCFDuplex : IUserServiceWCF
    {
    }

    [ServiceContract(CallbackContract = typeof(ICompanyServiceListener))]
    public interface ICompanyServiceWCFDuplex : ICompanyServiceWCF
    {
    }

    [ServiceContract(CallbackContract = typeof(IFilerServiceListener))]
    public interface IFilerServiceWCFDuplex : IFilerServiceWCF
    {
    }

    [ServiceContract(CallbackContract = typeof(IRoomManagementServiceListener))]
    public interface IRoomManagementServiceWCFDuplex : IRoomManagementServiceWCF
    {
    }

    [ServiceContract(CallbackContract = typeof(ICloudCapabilityServiceListener))]
    public interface ICloudCapabilityServiceWCFDuplex : ICloudCapabilityServiceWCF
    {
    }

    [ServiceContract(CallbackContract = typeof(IActiveSessionListener))]
    public interface IActiveSessionWCFDuplex : IActiveSessionWCF
    {
    }

    /// <summary>
    /// The callback of the company service.
    /// </summary>
    public interface ICompanyServiceListener : IReconnectibleClient
    {
    }

    /// <summary>
    /// A client of all the server services. GetConnector hands it to each service as that
    /// service's listener.
    /// </summary>
    public interface IServerListener : IReconnectibleClient
    {
    }

    /// <summary>
    /// The callback of the SimArena.
    /// </summary>
    public interface ISimArenaListener : IReconnectibleClient
    {
    }

    public interface ICompetencyService : IAvalancheServiceInternal, IAvailabilityTestable, ICompetencyServiceWCF
    {
    }

    public interface IFilerService : IAvalancheServiceInternal, IAvailabilityTestable, IFilerServiceWCFDuplex, IFilerServiceWCF
    {
    }

    public interface IRoomManagementService : IAvalancheServiceInternal, IAvailabilityTestable, IRoomManagementServiceWCFDuplex, IRoomManagementServiceWCF
    {
    }
}
