using System;
using System.Collections.Generic;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.Types;

namespace R3.Avalanche.Server
{
    /// <summary>
    /// Specifies the behaviour of a manager for local Areopagus service execution profiles retrieval and
    /// update
    /// </summary>
    public interface IProfileManager
    {
        /// <summary>
        /// The database configuration information currently in use
        /// </summary>
        IDatabaseConfigurationInfo DbConfiguration { get; set; }

        /// <summary>
        /// An enumeration all the profiles known to this manager
        /// </summary>
        IList<ProfileDBConfig> AllProfiles { get; }

        /// <summary>
        /// Use the returned profile afterwards, as it and newConfig may be different objects.
        /// </summary>
        ProfileDBConfig CreateProfile(ProfileDBConfig newConfig);

        void DeleteProfile(Guid profileId);

        /// <summary>
        /// Retrieve (optionally create, based on named profile name) a execution profile from the
        /// database configuration parameters acessible by the hosting company service
        /// </summary>
        /// <param name="applicationName">Can be null for a service profile</param>
        /// <returns>A non-null profile, whether created or recovered from existing config</returns>
        ProfileDBConfig GetProfile(string companyId, string applicationName, string profileName);

        /// <summary>
        /// Retrieve (optionally create, based on named profile name) a execution profile from the
        /// database configuration parameters acessible by the hosting company service
        /// </summary>
        /// <param name="applicationName"></param>
        /// <returns>A non-null profile, whether created or recovered from existing config</returns>
        ProfileDBConfig GetActiveProfile(string applicationName);

        /// <summary>
        /// Returns a list because one email can match several profiles; GetProfileByEmail narrows
        /// the match with an alias.
        /// </summary>
        List<ProfileDBConfig> GetAllProfileByEmail(string email);


        /// <summary>
        /// Retrieve (optionally create, based on named profile name) a execution profile from the
        /// database configuration parameters acessible by the hosting company service
        /// </summary>
        /// <param name="email">Email id of the Company</param>
        /// <param name="alias">alias of the hosted company</param>
        /// <returns>A non-null profile, whether created or recovered from existing config</returns>
        ProfileDBConfig GetProfileByEmail(string email, string alias);



        ProfileDBConfig GetProfileBasedOnAlias(string serverAlias);

        ProfileDBConfig GetProfileBasedOnId(Guid profileUniqueId);

        void SaveProfile(ProfileDBConfig config);

        void ActivateProfile(Guid profileId);

        #region Subscription database controllers

        IList<ProductPlan> AllProductPlans { get; }

        ProductPlan GetPlan(Guid planId);

        ProductPlan GetPlanFromName(string planName);

        /// <summary>
        /// CreatePlan returns the plan, as CreateProfile does, while SavePlan returns nothing.
        /// </summary>
        ProductPlan CreatePlan(ProductPlan plan);

        void SavePlan(ProductPlan plan);

        void DeletePlan(Guid planId);

        /// <summary>
        /// Adding and updating share one call. Cancel and delete are separate calls, so a cancelled
        /// subscription need not be removed.
        /// </summary>
        void AddOrUpdateSubscription(SubscriptionRecord subscriptionRecord);

        void CancelSubscription(Guid subscriptionId);

        void DeleteSubscription(Guid subscriptionId);

        /// <summary>
        /// This takes a server alias, while the active-only variant takes a ProfileDBConfig, so
        /// when starting from an alias, resolve the profile first.
        /// </summary>
        IList<SubscriptionRecord> GetAllSubscriptionsForServer(string serverAlias);

        IList<SubscriptionRecord> getAllActiveSubscriptionsForServer(ProfileDBConfig profile);

        SubscriptionRecord GetSubscription(Guid subscriptionId);

        #endregion

        IList<ScenarioDetails> GetScenariosForServer(string serverAlias);


        /// <summary>
        /// Features come back as string pairs, so callers parse any values they need.
        /// </summary>
        Dictionary<string, string> GetServerFeatures(ProfileDBConfig profileDBConfig, string companyName);
    }
}
