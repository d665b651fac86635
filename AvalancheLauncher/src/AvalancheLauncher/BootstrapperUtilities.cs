using System;
using R3.Avalanche.Types;

namespace AvalancheLauncher
{
    /// <summary>
    /// Cloud addresses are "companyid.cloud-domain", the cloud domain being
    /// ReleaseConstants.OBNOTIX_CLOUD_SERVICE_ADDRESS. Remembered servers are stored with that
    /// domain replaced by a marker, so they follow the domain the configuration names.
    /// </summary>
    public static class BootstrapperUtilities
    {
        const string STORED_CLOUD_DOMAIN = "{CloudDomain}";

        static string cloudDomainSuffix
        {
            get { return "." + ReleaseConstants.OBNOTIX_CLOUD_SERVICE_ADDRESS; }
        }

        public static bool IsStagingSite
        {
            get { return ReleaseConstants.OBNOTIX_CLOUD_SERVICE_ADDRESS.IndexOf("staging", StringComparison.OrdinalIgnoreCase) >= 0; }
        }

        public static bool IsCloudServerAddress(string serverAddress)
        {
            return !string.IsNullOrEmpty(serverAddress)
                   && serverAddress.Length > cloudDomainSuffix.Length
                   && serverAddress.EndsWith(cloudDomainSuffix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A cloud address gives its company id; any other address is returned as it is.
        /// </summary>
        public static string GetCompanyIdFromServerAddress(string serverAddress)
        {
            if (!IsCloudServerAddress(serverAddress))
                return serverAddress;
            return serverAddress.Substring(0, serverAddress.Length - cloudDomainSuffix.Length);
        }

        /// <summary>
        /// A company id gives its cloud address; text that already holds a dot is an address and is
        /// returned as it is.
        /// </summary>
        public static string GetServerAddressFromCompanyId(string companyId)
        {
            if (string.IsNullOrWhiteSpace(companyId) || companyId.Contains("."))
                return companyId;
            return companyId.Trim() + cloudDomainSuffix;
        }

        public static string SubstituteCloudDomainForStorage(string serverAddress)
        {
            if (!IsCloudServerAddress(serverAddress))
                return serverAddress;
            return GetCompanyIdFromServerAddress(serverAddress) + "." + STORED_CLOUD_DOMAIN;
        }

        public static string UnsubstituteStoredCloudDomain(string storedServerAddress)
        {
            return storedServerAddress.Replace(STORED_CLOUD_DOMAIN, ReleaseConstants.OBNOTIX_CLOUD_SERVICE_ADDRESS);
        }
    }
}
