/*
 * Single-instance service that answers bootstrap queries by calling three callbacks handed in at
 * construction: the server details source, the download parameter factory and the missing apps
 * calculator. It keeps no other state, and because ConcurrencyMode is Multiple, calls can run at
 * the same time on the one instance.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, 
        UseSynchronizationContext = false, 
        ConcurrencyMode = ConcurrencyMode.Multiple,
        AutomaticSessionShutdown = false)]
    public class AvalancheBootstrapperService : IAvalancheBootstrapperService
    {
        private readonly ServerDetailsSourceHandler serviceDetailsSource;
        private readonly Func<StorageTransferTicket> TransferParametersFactory;
        private MissingAppsCalculator missingAppsCalculator;

        public AvalancheBootstrapperService(ServerDetailsSourceHandler serviceDetailsSource, Func<StorageTransferTicket> transferParametersFactory, MissingAppsCalculator missingAppsCalculator)
        {
            this.serviceDetailsSource = serviceDetailsSource;
            TransferParametersFactory = transferParametersFactory;
            this.missingAppsCalculator = missingAppsCalculator;
        }

        public void GetServerDetails(string serverAlias, out string applicationName, out Version version, out bool forceRedownload, out string semanticVersion)
        {
            serviceDetailsSource.Invoke(serverAlias, out applicationName, out version, out semanticVersion);

            // This is always false here, because the details source gives no value for it.
            forceRedownload = false;
        }
        
        public StorageTransferTicket GetAvalancheAppDownloadParameters()
        {
            return TransferParametersFactory.Invoke();
        }

        public List<string> GetMissingLatestApps()
        {
            // The calculator may be null, and callers then get an empty list rather than null.
            if (missingAppsCalculator != null)
            {
                return missingAppsCalculator.Invoke();
            }

            return new List<string>();
        }   

    }
}
