/*
 * Defines the web-callable WCF contract for managing hosted servers, their subscriptions and
 * product plans, plus helpers for cloud storage and app downloads. Most calls address servers by
 * alias, others by profile Guid, and several return the ProfileDBConfig record. Every operation
 * uses the wrapped body style, so parameters, out values and return values travel as named
 * elements under a wrapper for the operation.
 */
using R3.Avalanche.Cloud;
using R3.Avalanche.Server;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace R3.Avalanche.Types
{
  /// <summary>
  /// ServiceKnownType adds string[] to the types the serializer accepts in every operation here. A
  /// string array can then appear where the declared type is object or another base type.
  /// </summary>
  [ServiceContract]
  [ServiceKnownType(typeof(string[]))]
  public interface IServerSystemManagerService
  {
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    ProfileDBConfig CreateNewServer(string serverAlias, string companyId, string applicationName, string profileName, UserAccountInformation adminInfo);

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    bool DoesServerExist(string serverAlias);

    /// <summary>
    /// The out endpoint needs the wrapped style, because a bare body carries only one value in each
    /// direction.
    /// </summary>
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    string GetServiceIdForServer(string serverAlias, out System.Net.IPEndPoint cloudManagementAddress);

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    void ForceKillServer(string serverAlias);

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    void DeleteServer(string serverAlias);

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    void RefreshPlugin(string serverAlias);

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    IList<ProfileDBConfig> GetAllRegisteredServers();

    /// <summary>
    /// WCF sends the dictionary as a list of key/value pairs. Lookups on the rebuilt dictionary use
    /// ProfileDBConfig's own Equals and GetHashCode.
    /// </summary>
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    Dictionary<ProfileDBConfig, ProfileRealtimeStatus> GetAllRegisteredServersStatus();

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    string GetServerOwnerName();

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    List<ProfileDBConfig> GetAllServerByEmail(string email);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    ProfileDBConfig GetServerByEmail(string email, string alias);
    
    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    SubscriptionRecord GetSubscription(Guid subscriptionId);
    

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    void AddOrUpdateSubscription(SubscriptionRecord subscriptionRecord);


    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    void DeleteSubscription(Guid subscriptionId);


    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    void CancelSubscription(Guid subscriptionId);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    IList<SubscriptionRecord> GetAllSubscriptionsForServer(string serverAlias);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    ProfileDBConfig GetProfile(string serverAlias);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    ProfileDBConfig GetProfileBasedOnId(Guid profileId);

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    void UpdateProfileDetails(ProfileDBConfig config);

    /// <summary>
    /// Returning Task&lt;long&gt; makes this a task-based operation. The contract still describes a
    /// long result, and the service can complete it asynchronously.
    /// </summary>
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    Task<long> GetProfileSize(Guid profileId);

    /// <summary>
    /// Returns nothing directly; its one value comes back through the out parameter in the wrapped
    /// response.
    /// </summary>
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    void GetAmazonS3Details(out String awsAccessKey);

    /// <summary>
    /// Takes a policy document that is already Base64-encoded and returns a string.
    /// </summary>
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    string SignAmazonS3Document(string policyDocumentBase64);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    void Ping();

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    StorageTransferTicket GetAvalancheAppDownloadParameters(string applicationName, string version);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    string GetS3ClientAppStoragePath();

    /// <summary>
    /// The defaults for useNewId and overwrite are C# optional parameters that the compiler fills
    /// in at call sites using this interface. They are not part of the WCF contract, so a message
    /// built any other way must supply both values.
    /// </summary>
    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    ProfileDBConfig BackupServerDataToNewServer(string serverAlias, string targetClusterConnectionString, string targetProfileDbConnectionString, string targetServerOwnerName, bool useNewId = true, bool overwrite = false);

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    IList<ProductPlan> GetAllRegisteredPlans();

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    ProductPlan CreateNewPlan(ProductPlan plan);

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    ProductPlan GetPlan(Guid planId);

    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    [OperationContract]
    ProductPlan GetPlanFromName(string planName);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    void SavePlan(ProductPlan plan);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    void DeletePlan(Guid planId);

    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
    IList<ScenarioDetails> GetScenariosForServer(String serverAlias);
  }

}
