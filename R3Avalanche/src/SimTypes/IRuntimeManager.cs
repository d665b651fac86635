/*
 * Contract for building runtime configurations for non-cloud use, on disk or in memory, and for
 * cloud use, plus a default cloud profile configuration, a proxy factory for the user account
 * provider service at a given address, and a settable data source zip file path.
 */
using R3.Avalanche.Utils;
using R3.Avalanche.Types;
using R3.Avalanche.Server;
using R3.Avalanche.Database.NH;

namespace R3.Avalanche.SimTypes
{
    public interface IRuntimeManager
    {
        RuntimeConfiguration CreateStandardConfigForNonCloud( string applicationName, bool isLocal);
        RuntimeConfiguration CreateStandardConfigForNonCloudInMemory( string applicationName, bool isLocal);
        RuntimeConfiguration CreateConfigForCloud( ProfileDBConfig profileDbConfig, string serverOwnerName, string preferredCloudProviderId, string accountProviderServiceAddress, IDatabaseConfigurationInfo managedAvdbCluster);
        WCFProxyFactory<IUserAccountProviderService> GetDefaultUserAccountProvider(string providerServiceAddress);
        ProfileDBConfig CreateDefaultProfileConfigForCloud(string alias, string companyId, string applicationName, string profileName);
        string DataSourceZipFile { get; set; } 
    }
}
