/*
 * The WCF contract a bootstrapper calls for server details by alias, app download parameters, and
 * the names of missing apps.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace R3.Avalanche.Types
{
    [ServiceContract]
    public interface IAvalancheBootstrapperService
    {
        /// <summary>
        /// Under WCF, the out parameters travel back in the reply, so one call yields all five
        /// values.
        /// </summary>
        [OperationContract]
        void GetServerDetails(string serverAlias,
                     out string applicationName,
                     out System.Version version,
                     out bool forceRedownload,
                     out string semanticVersion);

        [OperationContract]
        StorageTransferTicket GetAvalancheAppDownloadParameters();

        [OperationContract]
        List<string> GetMissingLatestApps();
    }

}
