using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Linq;
using R3.Avalanche.Types;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Utils;
using R3.Avalanche.Cloud;
using Type = System.Type;
using NHibernate.Util;
using Autofac;
using Contract = System.Diagnostics.Contracts.Contract;
namespace R3.Avalanche.Server
{
    /// <summary>
    /// Stores licensing profiles, product plans and subscription records for every application, and
    /// works out a server's licensed features from them. Each public call opens its own session, so
    /// returned entities are detached.
    /// </summary>
    public class ProfileManager : IProfileManager
    {
        ISessionFactory _sessionFactory;
        IDatabaseConfigurationInfo dbConfiguration;
        /// <summary>
        /// Static, so every ProfileManager shares one scope, and the last constructor that takes a
        /// scope replaces it for all instances. Scenario lookups resolve from it.
        /// </summary>
        static ILifetimeScope _lifetimeScope;
        public static TimeSpan CLOUD_TIMEOUT_THRESHOLD = TimeSpan.FromMinutes(1d);
        public IDatabaseConfigurationInfo DbConfiguration
        {
            get
            {
                return dbConfiguration;
            }
            set
            {
                dbConfiguration = value;
                // Assigning a configuration rebuilds the session factory for only these three
                // mappings. The constructors without a configuration leave the factory null until
                // this setter runs.
                _sessionFactory = NHibernateUtils.CreateSessionFactory(dbConfiguration, true, new Type[] { typeof(ProductPlanMap), typeof(ProfileDBConfigMap), typeof(SubscriptionRecordMap) });
            }
        }

        public ProfileManager()
        {

        }

        public ProfileManager(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;
        }

        public ProfileManager(ILifetimeScope lifetimeScope, IDatabaseConfigurationInfo dbConfiguration)
        {
            DbConfiguration = dbConfiguration;
            _lifetimeScope = lifetimeScope;
        }

        //Get all profiles.
        public IList<ProfileDBConfig> AllProfiles
        {
            get
            {
                using (ISession session = _sessionFactory.OpenSession())
                {
                    using (session.BeginTransaction())//this is really not neccessary since we are just reading
                    {
                        ICriteria criteria = session.CreateCriteria<ProfileDBConfig>();
                        IList<ProfileDBConfig> profiles = criteria.List<ProfileDBConfig>();
                        return setManager(profiles);
                    }
                }
            }
        }

        /// <summary>
        /// Create AND save a new profile
        /// Check if this is the first profile of the app, make it the default
        /// </summary>
        /// <param name="newConfig"></param>
        /// <returns></returns>
        public ProfileDBConfig CreateProfile(ProfileDBConfig newConfig)
        {
            // Resetting the id makes Save insert a new row, with the GuidComb generator assigning
            // the id.
            newConfig.UniqueId = Guid.Empty;
            using (ISession session = _sessionFactory.OpenSession())
            {
                using (ITransaction trans = session.BeginTransaction())
                {
                    //first check if this profile should be the default
                    var isFirstProfile = session.QueryOver<ProfileDBConfig>().Where(p => p.ApplicationName == newConfig.ApplicationName && p.IsActive).RowCount() == 0;
                    // The first profile of an application becomes active. Otherwise IsActive is
                    // kept exactly as the caller passed it.
                    if (isFirstProfile) newConfig.IsActive = true;

                    session.Save(newConfig);
                    trans.Commit();
                    return setManager(newConfig);
                }
            }
        }

        //Delete a profile
        public void DeleteProfile(Guid profileId)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                using (ITransaction trans = session.BeginTransaction())
                {
                    ProfileDBConfig profile_config = session.Get<ProfileDBConfig>(profileId);
                    // Nothing is committed on this path, so disposing the transaction leaves the
                    // database unchanged.
                    if (profile_config == null)
                    {
                        //there might be a case where the profile has been deleted in another thread,
                        //so just return and do nothing
                        return;
                    }

                    //delete all subscription records for this PROFILE
                    getAllSubscriptionsForServer(session, profile_config).Foreach(session.Delete);

                    session.Evict(profile_config);
                    session.Delete(profile_config);

                    //if this profile is the active one, and there are other profiles for the app, assign the last profile as active
                    //Use the last profile because the created date is not available unfortunately
                    var all_profiles_for_app = session.QueryOver<ProfileDBConfig>().Where(p => p.ApplicationName == profile_config.ApplicationName).List().ToList();
                    // If no profile of the application is left active, the last one in query order
                    // is activated. The query has no ORDER BY, so the database's row order decides
                    // which one. If no profile is left, none is activated.
                    if (all_profiles_for_app.Any(p => p.IsActive) == false)
                    {
                        var profileToActivate = all_profiles_for_app.LastOrDefault();
                        if (profileToActivate != null)
                        {
                            profileToActivate.IsActive = true;
                            session.SaveOrUpdate(profileToActivate);
                        }
                    }

                    // This single commit covers the subscription deletions, the profile deletion
                    // and the reactivation together.
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// InsensitiveLike treats each argument as a pattern, so % or _ in the input act as
        /// wildcards. When several rows match, the first one returned by the database is used.
        /// </summary>
        public ProfileDBConfig GetProfile(string companyId, string applicationName, string profileName)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                using (session.BeginTransaction())//this is really not neccessary since we are just reading
                {
                    ICriteria criteria = session.CreateCriteria<ProfileDBConfig>();
                    criteria.Add(Restrictions.InsensitiveLike("CompanyId", companyId));
                    criteria.Add(Restrictions.InsensitiveLike("ApplicationName", applicationName));
                    criteria.Add(Restrictions.InsensitiveLike("ProfileName", profileName));
                    IList<ProfileDBConfig> profiles = criteria.List<ProfileDBConfig>();
                    if (profiles.Count > 0) return setManager(profiles[0]);
                    return null;
                }
            }
        }

        /// <summary>
        /// Precedence is the first active profile, then the profile whose ProfileName and CompanyId
        /// are both "Default" (an exact, case-sensitive match in memory), then null.
        /// </summary>
        public ProfileDBConfig GetActiveProfile(string applicationName)
        {
            using (var session = _sessionFactory.OpenSession())
            {
                var all_profiles = session.QueryOver<ProfileDBConfig>().Where(x => x.ApplicationName == applicationName).List();
                var profiles = all_profiles.Filter(prof => prof.IsActive);
                if (profiles.Count > 0) return setManager(profiles[0]);
                var default_Profile = all_profiles.FindFirst(prof => prof.ProfileName == "Default" && prof.CompanyId == "Default");
                if (default_Profile != null) return setManager(default_Profile);

                //no active profiles for this application, and no default profiles
                //return null
                return null;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when no profile has this email.
        /// </summary>
        public List<ProfileDBConfig> GetAllProfileByEmail(string email)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                var results = session.Query<ProfileDBConfig>().Where(p => p.ContactEmail == email).ToList();
                if (results.Count > 0)
                    return setManager(results);
            }
            return null;
        }


        //Get a profile using email and Alias
        public ProfileDBConfig GetProfileByEmail(string email, string alias)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                // No match gives null, and setManager passes null through.
                var results = session.Query<ProfileDBConfig>().FirstOrDefault(p => p.ContactEmail == email && p.Alias == alias);
                return setManager(results);
            }
        }

        //Get a profile using alias
        public ProfileDBConfig GetProfileBasedOnAlias(string serverAlias)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                using (session.BeginTransaction())//this is really not neccessary since we are just reading
                {
                    return setManager(getProfileFromAlias(session, serverAlias));
                }
            }
        }

        // internal method for fetching a DatabseProfile object from an alias
        ProfileDBConfig getProfileFromAlias(ISession session, string serverAlias)
        {
            // Runs inside the caller's session. The alias is matched case-insensitively as a LIKE
            // pattern, and the first match wins.
            var criteria = session.CreateCriteria<ProfileDBConfig>();
            criteria.Add(Restrictions.InsensitiveLike("Alias", serverAlias));
            IList<ProfileDBConfig> profiles = criteria.List<ProfileDBConfig>();
            if (profiles.Count > 0) return setManager(profiles[0]);
            return null;
        }

        //based on the profile guid
        public ProfileDBConfig GetProfileBasedOnId(Guid profileUniqueId)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                ProfileDBConfig profile = session.Get<ProfileDBConfig>(profileUniqueId);
                return setManager(profile);
            }
        }

        //Save a profile
        public void SaveProfile(ProfileDBConfig config)
        {
            // An empty id means the profile was never saved. Update cannot insert it.
            if (config.UniqueId == Guid.Empty)
                throw new ArgumentException("Please use CreateProfile to create a new profile.");
            using (ISession session = _sessionFactory.OpenSession())
            {
                using (ITransaction trans = session.BeginTransaction())
                {
                    session.Update(config);
                    trans.Commit();
                }
            }
        }

        //Set the specified profile as the default for its application.
        // Deactivate any other active profiles for the application.
        public void ActivateProfile(Guid profileId)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                // The profile stays attached to this session. If it is already active, the query
                // below returns this same instance, so it is set false and then true again and
                // ends up active.
                ProfileDBConfig profile = session.Get<ProfileDBConfig>(profileId);
                // An unknown id does nothing.
                if (profile == null) return;
                var target_application_name = profile.ApplicationName;
                using (ITransaction trans = session.BeginTransaction())
                {
                    var active_profiles = session.QueryOver<ProfileDBConfig>().Where(x => x.ApplicationName == target_application_name && x.IsActive).List();

                    //set old profiles to inactive
                    if (active_profiles.Count > 0)
                    {
                        foreach (var old_active_profile in active_profiles)
                        {
                            old_active_profile.IsActive = false;
                            session.Update(old_active_profile);
                        }
                    }

                    profile.IsActive = true;
                    session.Update(profile);

                    trans.Commit();
                }
            }
        }

        //Set the manager of DBConfigurationInfo as this object.
        //This is important because DBConfigurationInfo should refer to the correct configurationmanager when changing between active configurationinfo's
        private ProfileDBConfig setManager(ProfileDBConfig config)
        {
            // Every profile returned to callers goes through here, so its Manager points at this
            // instance.
            if (config == null) return null;
            config.Manager = this;
            return config;
        }

        private T setManager<T>(T configs)
            where T : class, IEnumerable<ProfileDBConfig>
        {
            if (configs == null) return null;
            // Each profile in the collection is mutated in place, and the original collection is
            // returned.
            configs.ToList().ForEach(config => setManager(config));
            return configs;
        }

        /// <summary>
        /// Get a flat list of product plans
        /// </summary>
        public IList<ProductPlan> AllProductPlans
        {
            get
            {
                using (ISession session = _sessionFactory.OpenSession())
                {
                    return session.CreateCriteria<ProductPlan>().List<ProductPlan>();
                }
            }
        }

        public ProductPlan GetPlan(Guid planId)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                return session.Load<ProductPlan>(planId);
            }
        }

        public ProductPlan GetPlanFromName(string planName)
        {
            if (string.IsNullOrEmpty(planName))
                return null;

            using (ISession session = _sessionFactory.OpenSession())
            {
                ICriteria criteria = session.CreateCriteria<ProductPlan>();
                // A case-insensitive exact match. UniqueResult gives null when nothing matches and
                // throws when more than one plan matches.
                criteria.Add(Restrictions.Eq("Name", planName).IgnoreCase());
                return criteria.UniqueResult<ProductPlan>();
            }
        }

        public ProductPlan CreatePlan(ProductPlan plan)
        {
            // Forces an insert with a generated id, as in CreateProfile.
            plan.UniqueId = Guid.Empty;
            using (ISession session = _sessionFactory.OpenSession())
            {
                using (ITransaction trans = session.BeginTransaction())
                {
                    session.Save(plan);
                    trans.Commit();
                    return plan;
                }
            }
        }

        public void SavePlan(ProductPlan plan)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                using (ITransaction trans = session.BeginTransaction())
                {
                    session.Update(plan);
                    trans.Commit();
                }
            }
        }

        public void DeletePlan(Guid planId)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                using (ITransaction trans = session.BeginTransaction())
                {
                    ProductPlan plan = session.Load<ProductPlan>(planId);
                    session.Delete(plan);
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Called by the server and webservice to get the features of the server
        /// From a special webservice method
        /// </summary>
        /// <param name="profileDBConfig"></param>
        /// <param name="companyName"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetServerFeatures(ProfileDBConfig profileDBConfig, string companyName)
        {
            //start with minimum features
            Dictionary<string, string> minimumFeatures = getMinimumFeatures(profileDBConfig.ApplicationName, companyName);

            //then add features licensed by subscription records
            var activeSubscriptions = getAllActiveSubscriptionsForServer(profileDBConfig);
            Dictionary<string, string> licensedFeatures = getLicensedFeaturesFromSubscriptions(activeSubscriptions);

            // Minimum defaults are combined with the features merged from active subscriptions.
            return minimumFeatures.DictionaryOverride(licensedFeatures);
        }

        /// <summary>
        /// Merges plan features across subscriptions. The first value for a key is kept as is. A
        /// later numeric value is added to the stored one and the sum is truncated to an int, so
        /// "5" then "3" gives "8", and "2.7" then "1.6" gives "4". A later non-numeric value
        /// replaces the stored one, so the last subscription in list order wins.
        /// </summary>
        private static Dictionary<string, string> getLicensedFeaturesFromSubscriptions(IList<SubscriptionRecord> activeSubscriptions)
        {
            // A null list gives an empty dictionary.
            activeSubscriptions = activeSubscriptions ?? new List<SubscriptionRecord>();

            Dictionary<string, string> featuresToGrant = new Dictionary<string, string>();

            foreach (SubscriptionRecord record in activeSubscriptions)
            {
                // A subscription without a plan grants nothing.
                if (record.Plan != null)
                {
                    foreach (KeyValuePair<string, string> feature in record.Plan.Features)
                    {
                        string value = feature.Value;

                        if (featuresToGrant.ContainsKey(feature.Key) == false)
                            featuresToGrant[feature.Key] = value;
                        else
                        {
                            double numVal;
                            if (double.TryParse(value, out numVal))
                                featuresToGrant[feature.Key] = ((int)(double.Parse(featuresToGrant[feature.Key]) + numVal)).ToString();
                            else
                                featuresToGrant[feature.Key] = value;
                        }
                    }
                }
            }

            return featuresToGrant;
        }

        /// <summary>
        /// Fixed baseline features for every server. productType receives the profile's
        /// ApplicationName.
        /// </summary>
        private static Dictionary<string, string> getMinimumFeatures(string productType, string companyName)
        {
            //these are the minimum features that <<Should Always>> be granted to the server
            Dictionary<string, string> minimumFeatures = new Dictionary<string, string>();
            minimumFeatures[LicenceKey.NumberOfSeats.ToString()] = "1";
            minimumFeatures[LicenceKey.MaxGroupSize.ToString()] = "1";
            minimumFeatures[LicenceKey.MaxScenariosInLibrary.ToString()] = "1";
            minimumFeatures[LicenceKey.MaxScenarioDurationInMinutes.ToString()] = "1";
            minimumFeatures[LicenceKey.MaxUserAccounts.ToString()] = "2";


            minimumFeatures[LicenceKey.DesignerModule.ToString()] = LicenceValues.Basic.ToString();

            minimumFeatures[LicenceKey.CompanyName.ToString()] = companyName;
            // 1 * 1024 = 1024 MB.
            minimumFeatures[LicenceKey.CloudStorageQuotaInMBytes.ToString()] = (1 * 1024).ToString();

            //Should the server have Enterprise server privilege?
            minimumFeatures[LicenceKey.Server.ToString()] = "Y";

            //Should the server have the client module
            minimumFeatures[LicenceKey.Client.ToString()] = "Y";

            //Does the server have group participants
            minimumFeatures[LicenceKey.GroupParticipants.ToString()] = "Y";

            //Does the server have Editing in Groupsessions?
            minimumFeatures[LicenceKey.EditingGroupSessions.ToString()] = "Y";

            //Does the server have Compliance Module
            minimumFeatures[LicenceKey.ComplianceModule.ToString()] = "Y";

            //Does the server have Debrief module
            minimumFeatures[LicenceKey.DebriefModule.ToString()] = "Y";

            //Does the server have Reporting module
            minimumFeatures[LicenceKey.ReportingModule.ToString()] = "Y";

            //Does the server have Faciliator Control Panel?
            minimumFeatures[LicenceKey.FacilitatorControlPanel.ToString()] = "Y";

            //Does the server have Blue Box (AASG) ?
            minimumFeatures[LicenceKey.BlueBoxModule.ToString()] = "Y";

            minimumFeatures[LicenceKey.InstallationId.ToString()] = "FFFF-FFFF-FFFF-FFFF-FFFF-FFFF";
            minimumFeatures[LicenceKey.ProductType.ToString()] = productType;
            // The invariant culture makes this "12/31/9999 23:59:59" whatever the server's culture
            // is.
            minimumFeatures[LicenceKey.MaintenanceUntil.ToString()] = DateTime.MaxValue.ToString(CultureInfo.InvariantCulture);
            minimumFeatures[LicenceKey.LicenseKey.ToString()] = "0000-0000-0000-0000-0000-0000";
            return minimumFeatures;
        }

        /// <summary>
        /// Save a subscription to the database
        /// </summary>
        /// <param name="subscriptionRecord"></param>
        public void AddOrUpdateSubscription(SubscriptionRecord subscriptionRecord)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                using (ITransaction trans = session.BeginTransaction())
                {
                    // SaveOrUpdate inserts or updates depending on whether the record's id is
                    // unsaved.
                    session.SaveOrUpdate(subscriptionRecord);
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Cancelling the subscription is stopping all future payments. It is only meaningful in the conext of a recurring purchase, such as a lease, a rent or a mortgADD.
        /// When a subscription is canceled, all future recurring payments will stop but the subscription will still be active until end of the paid period.
        /// IsSubscribed is still true, but AccessEndStatus Beceames Expires At End Of Paid Period
        /// </summary>
        /// <param name="subscriptionId"></param>
        public void CancelSubscription(Guid subscriptionId)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                using (ITransaction trans = session.BeginTransaction())
                {
                    // An unknown id makes item null, so the next line throws
                    // NullReferenceException.
                    var item = session.Get<SubscriptionRecord>(subscriptionId);
                    item.IsCancelled = true;
                    // Stored in UTC, which matches the UTC comparisons used for expiry.
                    item.CancellationDate = DateTime.UtcNow;
                    session.Update(item);
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Delete a subscription by it's ID
        /// </summary>
        /// <param name="subscriptionId"></param>
        public void DeleteSubscription(Guid subscriptionId)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                using (ITransaction trans = session.BeginTransaction())
                {
                    var item = session.Get<SubscriptionRecord>(subscriptionId);
                    session.Delete(item);
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Get all subscription records for a given server alias
        /// </summary>
        /// <param name="serverAlias"></param>
        /// <returns></returns>
        public IList<SubscriptionRecord> GetAllSubscriptionsForServer(string serverAlias)
        {
            // An unknown alias gives an empty list, not null.
            using (ISession session = _sessionFactory.OpenSession())
            {
                var profile = this.getProfileFromAlias(session, serverAlias);
                if (profile != null)
                {
                    return getAllSubscriptionsForServer(session, profile);
                }
            }
            return new List<SubscriptionRecord>();
        }

        //internal method for fetching all subscriptions that are actively licensing a particular profile
        public IList<SubscriptionRecord> getAllActiveSubscriptionsForServer(ProfileDBConfig profile)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                var criteria2 = session.CreateCriteria<SubscriptionRecord>();
                criteria2.Add(Restrictions.Eq("Owner", profile));
                criteria2.Add(Restrictions.Gt("ExpiryDate", DateTime.UtcNow));           // Expire records that matter
                IList<SubscriptionRecord> subscriptions = criteria2.List<SubscriptionRecord>();
                return subscriptions;
            }
        }

        public SubscriptionRecord GetSubscription(Guid subscriptionId)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                var criteria2 = session.CreateCriteria<SubscriptionRecord>();
                // Matches on the InternalUniqueId property. No match gives null.
                criteria2.Add(Restrictions.Eq("InternalUniqueId", subscriptionId));
                return criteria2.List<SubscriptionRecord>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns every record for the profile, expired ones included. DeleteProfile uses it
        /// inside its own transaction.
        /// </summary>
        private static IList<SubscriptionRecord> getAllSubscriptionsForServer(NHibernate.ISession session, ProfileDBConfig profile)
        {
            ICriteria criteria2 = session.CreateCriteria<SubscriptionRecord>();
            criteria2.Add(Restrictions.Eq("Owner", profile));
            IList<SubscriptionRecord> subscriptions = criteria2.List<SubscriptionRecord>();
            return subscriptions;
        }

        /// <summary>
        /// An unknown alias gives an empty list.
        /// </summary>
        public IList<ScenarioDetails> GetScenariosForServer(string serverAlias)
        {
            using (ISession session = _sessionFactory.OpenSession())
            {
                ProfileDBConfig profile = this.getProfileFromAlias(session, serverAlias);
                if (profile != null)
                {
                    return getAllScenariosForServer(profile);
                }
            }
            return new List<ScenarioDetails>();
        }

        /// <summary>
        /// Needs a ProfileManager to have been built with a lifetime scope first, because both
        /// services are resolved from the static scope.
        /// </summary>
        IList<ScenarioDetails> getAllScenariosForServer(ProfileDBConfig profile)
        {
            CapabilityProvider provider = CloudConstants.GetCapabilityProviderFromConfigFile();
            IProfileUtils profileUtils = _lifetimeScope.Resolve<IProfileUtils>();
            string ownerName = CloudConstants.GetServerOwnerNameFromConfigFile();
            IDBProfile dbProfile = profileUtils.CreateDBProfile(profile, provider, ownerName, null, true);
            IScenarioStore scenarioStore = _lifetimeScope.Resolve<IScenarioStore>();

            if (scenarioStore == null)
            {
                return new List<ScenarioDetails>();
            }
            // Points the store at this profile's database before listing scenarios, so the list
            // comes from that database.
            scenarioStore.SwitchToDatabase(dbProfile.DefaultSessionFactory);
            var list = scenarioStore.GetScenarioList(BoolCondition.DontCare, BoolCondition.DontCare, BoolCondition.DontCare, true).ToList();
            foreach (var item in list)
            {
                // Script and Features are cleared on every returned item, so callers never get
                // them from this list.
                item.Script = null;
                item.Features = null;
            }
            return list;
        }
    }
}
