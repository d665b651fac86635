/*
 * Groups the server configuration with the database profile, cloud database info, capability
 * provider and owner details. Setting AvalancheProfile writes a derived unique id and upload
 * location into the current Configuration, so Configuration must already exist and be in place
 * first. CopyDetailsFrom either copies another instance or resets to empty values. Clone is a new
 * instance followed by CopyDetailsFrom. The Amazon properties forward to whatever
 * CapabilityProvider holds when they are read.
 */
using System;
using Amazon.EC2;
using Amazon.S3;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Server;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class RuntimeConfiguration
    {
        public ServerConfiguration Configuration { get; set; }

        public IDatabaseConfigurationInfo CloudDB { get; set; }

        public ICapabilityProvider CapabilityProvider { get; set; }

        public string ServerOwnerName { get; set; }
        public string PreferredCloudProviderId { get; set; }
        public WCFProxyFactory<IUserAccountProviderService> ExternalAccountProviderServiceAddress { get; set; }

        /// <summary>
        /// Constructor for Serialization/Reflection purposes only. Do not use.
        /// </summary>
        public RuntimeConfiguration()
        {
            // Creates both objects so that the AvalancheProfile setter and the Amazon forwarding
            // properties have something to work on.
            Configuration = new ServerConfiguration();
            CapabilityProvider = new CapabilityProvider();
        }

        public void CopyDetailsFrom(RuntimeConfiguration other)
        {
            if (other != null)
            {
                // Configuration is cloned, not shared, so edits to one instance do not reach the
                // other. It must be replaced before AvalancheProfile is assigned, because that
                // setter writes UniqueId and DefaultClientUploadLocation into the Configuration in
                // place at that moment. The other members are shared references.
                Configuration = other.Configuration.Clone();
                AvalancheProfile = other.AvalancheProfile;
                CloudDB = other.CloudDB;
				// A null provider is replaced with a new one, so the forwarding properties below
				// always have an object to call.
				this.CapabilityProvider = other.CapabilityProvider ?? new CapabilityProvider(); 
                ServerOwnerName = other.ServerOwnerName;
                PreferredCloudProviderId = other.PreferredCloudProviderId;
                ExternalAccountProviderServiceAddress = other.ExternalAccountProviderServiceAddress;
            }
            else
            {
                // Resets the existing Configuration in place. The next line then sets its UniqueId
                // to "" and its upload location to Local.
                Configuration.CopyDetailsFrom(null);
                AvalancheProfile = null;
                CloudDB = null;
				this.CapabilityProvider = new CapabilityProvider(); 
                ServerOwnerName = null;
                PreferredCloudProviderId = null;
                ExternalAccountProviderServiceAddress = null;
            }
        }

        private IDBProfile avalancheProfile;
        public IDBProfile AvalancheProfile
        {
            get
            {
                return avalancheProfile;
            }
            set
            {
                avalancheProfile = value;
                if (avalancheProfile != null)
                {
                    var profileConfig = avalancheProfile.ProfileConfig;
                    // Removes dashes from the id text and keeps its first five characters. For
                    // example, id text "1a2b3c4d-..." gives "1a2b3", and CompanyId "west" then
                    // gives UniqueId "west_1a2b3". A null CompanyId gives "_1a2b3".
                    var idPortion = profileConfig.UniqueId.ToString().Replace("-", "").Substring(0, 5);//Strip out dashes so that we are left with a purely alphanumeric string
                    Configuration.UniqueId = string.Format("{0}_{1}", profileConfig.CompanyId ?? "", idPortion ?? "");
                    Configuration.DefaultClientUploadLocation = ProfileConstants.GetProfileDirectory(profileConfig).Location;
                }
                else
                {
                    // Clearing the profile sets an empty UniqueId and puts client uploads back to
                    // local storage.
                    Configuration.UniqueId = "";
                    Configuration.DefaultClientUploadLocation = FileStorageRecordLocation.Local;
                }
            }
        }
        /// <summary>
        /// Each read goes through the provider current at that time, so replacing
        /// CapabilityProvider changes what these return.
        /// </summary>
        public IAmazonS3 Amazon_S3Client { get { return CapabilityProvider.Amazon_S3Client; } }
        public IAmazonEC2 Amazon_EC2Client { get { return CapabilityProvider.Amazon_EC2Client; } }
        public bool IsAmazonS3Usable { get { return CapabilityProvider.IsAmazonS3Usable; } }
        public bool IsAmazonEC2Usable { get { return CapabilityProvider.IsAmazonEC2Usable; } }


        public FileSystemRecordManager CreateFileManager()
        {
            // Builds a file manager from the current provider and owner name at the time of the
            // call.
            return new FileSystemRecordManager(CapabilityProvider, ServerOwnerName);
        }

        public RuntimeConfiguration Clone()
        {
            var newRuntimeConfig = new RuntimeConfiguration();
            newRuntimeConfig.CopyDetailsFrom(this);
            return newRuntimeConfig;
        }
    }
}
