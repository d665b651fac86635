using System;
using System.Linq;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using NHibernate.Mapping.ByCode.Conformist;
using NHibernate.Type;
using NHibernate.Mapping.ByCode;
namespace R3.Avalanche.Server
{
    /// <summary>
    /// Serializable. The manager field is excluded, so Manager is null after deserialization.
    /// </summary>
    [Serializable]
    public class ProfileDBConfig
    {
        [NonSerialized]
        ProfileManager manager; //circular reference is bad for serialisation

        /// <summary>
        /// Not virtual and not in the mapping, so it is never persisted.
        /// </summary>
        public ProfileManager Manager
        {
            get { return manager; }
            set { manager = value; }
        }

        //database related items
        public virtual Guid UniqueId { get; set; }															//unique profileID
        /// <summary>
        /// The three-argument constructor fills this with a new GUID string. The mapping makes it
        /// unique with a length of 450, so an insert with a duplicate alias fails.
        /// </summary>
        public virtual string Alias { get; set; }															//uniquely generated from server name + application name + profile name
        public virtual string CompanyId { get; set; }														//ID of the company
        public virtual string ProfileName { get; set; }														//Name of the profile
        public virtual string ApplicationName { get; set; }													//Should be a certain pre-defined string
        public virtual string ContactEmail { get; set; }													//Contact email id for server remote support
        public virtual bool IsActive { get; set; }															//Is this profile at the moment set as default
        public virtual string Description { get; set; }														//Some description of this server/profile
        public virtual FileStorageRecordLocation ProfileStorageType { get; set; }							//Server Storage or Cloud
        public virtual string PluginCacheKey { get; set; }													//Cache key of the server plugin
        public virtual bool IsProfileDirectoryInitialised { get; set; }										//indicates if the profile directory has been initialised for us - part of avalanche pro migration
        /// <summary>
        /// An empty or null ProfileName is shown as "Unknown", followed by the shortened UniqueId
        /// in parentheses.
        /// </summary>
        public virtual string ProfileDisplayName
        {
            get
            {
                var profileName = (String.IsNullOrEmpty(ProfileName)) ? "Unknown" : ProfileName;
                var displayName = Utilities.Truncate(UniqueId.ToString(), 7);
                return string.Format("{0} ({1})", profileName, displayName);
            }
        }

        //database connection information
        public virtual DatabaseEngineType DatabaseEngine { get; set; }
        public virtual string DatabaseConnectionString { get; set; }

        //cloud storage
        public virtual string Cloud_ServiceId { get; set; }

        /// <summary>
        /// NHibernate creates instances through this constructor.
        /// </summary>
        public ProfileDBConfig()
        {

        }

        public ProfileDBConfig(string companyId, string applicationName, string profileName)
            : this()
        {
            CompanyId = companyId;
            ApplicationName = applicationName;
            ProfileName = profileName;
            // Each new profile gets a fresh random alias.
            Alias = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// A shallow copy. The clone shares the same Manager instance.
        /// </summary>
        public ProfileDBConfig Clone()
        {
            return new ProfileDBConfig
            {
                UniqueId = this.UniqueId,
                Alias = this.Alias,
                CompanyId = this.CompanyId,
                ProfileName = this.ProfileName,
                ApplicationName = this.ApplicationName,
                ContactEmail = this.ContactEmail,
                IsActive = this.IsActive,
                Manager = this.Manager,
                Description = this.Description,
                ProfileStorageType = this.ProfileStorageType,
                PluginCacheKey = this.PluginCacheKey,
                IsProfileDirectoryInitialised = this.IsProfileDirectoryInitialised,
                DatabaseEngine = this.DatabaseEngine,
                DatabaseConnectionString = this.DatabaseConnectionString,
                Cloud_ServiceId = this.Cloud_ServiceId
            };
        }

        public override string ToString()
        {
            // For example, "Main - <engine> - App- Active". The suffix has no space before the
            // dash.
            var highlight = $"{ProfileName} - {DatabaseEngine} - {ApplicationName}";
            if (IsActive)
            {
                highlight += "- Active";
            }
            return highlight;
        }
    }

    public class ProfileDBConfigMap : ClassMapping<ProfileDBConfig>
    {
        public ProfileDBConfigMap()
        {
            // GuidComb assigns the id on Save when UniqueId is Guid.Empty.
            Id(x => x.UniqueId, map => map.Generator(NHibernate.Mapping.ByCode.Generators.GuidComb));																					//unique profileID
            Property(x => x.Alias, map => { map.Unique(true);map.Length(450); });																//uniquely generated from server name + application name + profile name
            // Saving with a null CompanyId, ProfileName or ApplicationName fails at the database.
            Property(x => x.CompanyId, map => map.NotNullable(true));																	//ID of the company
            Property(x => x.ProfileName, map => map.NotNullable(true));																	//Name of the profile
            Property(x => x.ApplicationName, map => map.NotNullable(true));																//Should be a certain pre-defined string
            Property(x => x.ContactEmail);																		//Contact email id for server remote support
            Property(x => x.IsActive);																			//Is this profile at the moment set as default
            Property(x => x.Description);																		//Some description of this server/profile
            Property(x => x.ProfileStorageType);																//Server Storage or Cloud
            Property(x => x.PluginCacheKey);																	//Cache key of the server plugin
            Property(x => x.IsProfileDirectoryInitialised);														//indicates if the profile directory has been initialised for us - part of avalanche pro migration
            // Stored as the enum member's name, so renaming a member breaks reading existing rows.
            Property(x => x.DatabaseEngine, map => map.Type<EnumStringType<DatabaseEngineType>>());												//DatabaseEngine
            Property(x => x.DatabaseConnectionString);															//DatabaseConnectionString
            Property(x => x.Cloud_ServiceId);																//ServerServiceID
        }
    }
}
