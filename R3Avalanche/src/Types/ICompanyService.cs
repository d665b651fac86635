/*
 * Declares the company service's WCF duplex contract. Clients call it to read and update the
 * company configuration and read licensed features. They also use it to query the server's
 * version, profile name, capabilities, machine id, connect info and plugin download details. The
 * internal interface adds a settable TransferServer for the server side.
 */
using System;
using System.ServiceModel;

namespace R3.Avalanche.Types
{
    [ServiceContract(CallbackContract = typeof(IReconnectibleClient))]
    public interface ICompanyServiceWCF : IAvalancheDuplexServiceWcf, IReconnectibleService, IPingableService
    {
        [OperationContract]
        CompanyConfig GetCompanyConfig();

        [OperationContract]
        IAvalancheFeatures GetLicencedFeatures();

        /// <summary>
        /// Unlike the store's UpdateCompanyConfig, this call also takes the caller's login.
        /// </summary>
        [OperationContract]
        void UpdateCompanyConfig(string login, CompanyConfig config);

        [OperationContract]
        Version GetServerVersion();

        [OperationContract]
        string GetServerProfileName();

        [OperationContract]
        ServerCapabilities GetServerCapabilities();

        [OperationContract]
        string GetServerMachineId();

        [OperationContract]
        GetServerConnectInfoResponse GetServerConnectInfo();

        [OperationContract]
        MachineCacheKey GetZippedPluginCacheKey();

        [OperationContract]
        string GetZippedPluginDownload();

        [OperationContract]
        byte[] GetPluginSynchronizationHash();
    }

    public interface ICompanyService : IAvalancheServiceInternal, IAvailabilityTestable, ICompanyServiceWCFDuplex, ICompanyServiceWCF
    {
        TransferServer TransferServer { get; set; }
    }
}
