/*
 * A settings object that can be written with both protobuf-net and .NET serialization. It holds a
 * server's id, mode flags, ports, upload location, service reference, web locations, key and
 * alias. CopyDetailsFrom either copies every stored property or resets them all to empty values,
 * and Clone is a new instance followed by CopyDetailsFrom. DefaultHostingPreset and
 * IsNonCloudServer are computed from the two mode flags and are not stored.
 */
using System;
using ProtoBuf;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// This class contains the runtime configuration.
    /// This configuration class is defined separately from the actual server configuration(ServerSettings.xml).
    /// This class is placed into the common component as it will be the configuration information 
    /// that will be passed along to the server manager to start a service(or termninate existing one).  It is also
    /// available to the client application so the client can learn where to look for other services as well.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class ServerConfiguration
    {
        /// <summary>
        /// The ProtoMember numbers identify fields in protobuf data. Changing or reusing a number
        /// stops existing data from reading back, so a new property needs an unused number.
        /// </summary>
        [ProtoMember(1)]
        public string UniqueId { get; set; }
        [ProtoMember(2)]
        public bool IsStandalone { get; set; }
        [ProtoMember(3)]
        public bool IsCloudServer { get; set; }
        [ProtoMember(4)]
        public int TransferPort { get; set; }
        [ProtoMember(5)]
        public int CloudManagementPort { get; set; }
        [ProtoMember(6)]
        public int MainRelayPort { get; set; }        
        /// <summary>
        /// The setter is internal, so code outside this assembly cannot set it.
        /// RuntimeConfiguration's AvalancheProfile setter writes it.
        /// </summary>
        [ProtoMember(7)]
        public FileStorageRecordLocation DefaultClientUploadLocation { get; internal set; }
        [ProtoMember(8)]
        public int BootstrapperWcfPort { get; set; }
        [ProtoMember(9)]
        public ServerServiceReference ServerReference { get; set; }
        [ProtoMember(10)]
        public string WebStoreLocation { get; set; }
        [ProtoMember(11)]
        public byte[] ServerSecurityKey { get; set; }
        [ProtoMember(12)]
        public string Alias { get; set; }//The alias name for the server
        [ProtoMember(13)]
        public string CloudWebSiteLocation {get; set;}
        
        /// <summary>
        /// Leaves every property at its type default: null, false, 0, and the enum's zero value for
        /// the upload location.
        /// </summary>
        public ServerConfiguration()
        {

        }

        /// <summary>
        /// A new property has to be added to both branches, or Clone will drop it.
        /// </summary>
        public void CopyDetailsFrom(ServerConfiguration other)
        {
            if (other != null)
            {
                UniqueId = other.UniqueId;
                IsStandalone = other.IsStandalone;
                IsCloudServer = other.IsCloudServer;
                TransferPort = other.TransferPort;
                CloudManagementPort = other.CloudManagementPort;
                MainRelayPort = other.MainRelayPort;                
                DefaultClientUploadLocation = other.DefaultClientUploadLocation;
                BootstrapperWcfPort = other.BootstrapperWcfPort;
                // ServerReference and the ServerSecurityKey array are assigned by reference, so a
                // clone shares those objects with its source.
                ServerReference = other.ServerReference;
                WebStoreLocation = other.WebStoreLocation;
                ServerSecurityKey = other.ServerSecurityKey;
                Alias = other.Alias;
                CloudWebSiteLocation = other.CloudWebSiteLocation;
            }
            else
            {
                UniqueId = null;
                IsStandalone = false;
                IsCloudServer = false;
                TransferPort = 0;
                CloudManagementPort = 0;
                MainRelayPort = 0;                
                // Resetting sets the upload location to Local explicitly, the same value
                // RuntimeConfiguration uses when no profile is set.
                DefaultClientUploadLocation = FileStorageRecordLocation.Local;
                BootstrapperWcfPort = 0;
                ServerReference = null;
                WebStoreLocation = null;
                ServerSecurityKey = null;
                Alias = null;
                CloudWebSiteLocation = null;
            }
        }

        public ServerConfiguration Clone()
        {
            var newServerConfig = new ServerConfiguration();
            newServerConfig.CopyDetailsFrom(this);
            return newServerConfig;
        }

        public WCFHosterPreset DefaultHostingPreset
        {
            get
            {
                // Standalone picks NetPiped. Every other case, cloud servers included, picks
                // TcpBased.
                return IsStandalone ? WCFHosterPreset.NetPiped : WCFHosterPreset.TcpBased;
            }
        }

        /// <summary>
        /// True only when both flags are false. With both flags true it is false, and
        /// DefaultHostingPreset is NetPiped.
        /// </summary>
        public bool IsNonCloudServer { get { return !IsCloudServer && !IsStandalone; } }

        public override string ToString()
        {
            // Also lists the two computed properties. The byte array prints through its default
            // ToString, so the key's bytes do not appear.
            return string.Format("UniqueId: {0}, IsStandalone: {1}, IsCloudServer: {2}, TransferPort: {3}, CloudManagementPort: {4}, MainRelayPort: {5}, DefaultClientUploadLocation: {6}, BootstrapperWcfPort: {7}, ServerReference: {8}, WebStoreLocation: {9}, ServerSecurityKey: {10}, Alias: {11}, CloudWebSiteLocation: {12}, DefaultHostingPreset: {13}, IsNonCloudServer: {14}", UniqueId, IsStandalone, IsCloudServer, TransferPort, CloudManagementPort, MainRelayPort, DefaultClientUploadLocation, BootstrapperWcfPort, ServerReference, WebStoreLocation, ServerSecurityKey, Alias, CloudWebSiteLocation, DefaultHostingPreset, IsNonCloudServer);
        }
    }
}
