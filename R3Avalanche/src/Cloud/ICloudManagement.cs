using System;
using System.Collections.Generic;
using System.ServiceModel;
using NHibernate;

namespace R3.Avalanche.Cloud
{
    /// <summary>
    /// This is the "node factory" - understanding what is available as a capability configuration to offer up the ability to
    /// create a new node type capable of handling the resource requirements requested
    ///
    /// Probably talk to remote machines directly to forumulate and join the cloud (the node engine)
    /// 
    /// e.g. Start with x GB RAM and 4 CPUs as a default template node
    /// 
    /// Prepare offers of various configurations depending on service templates and specs.
    /// 
    /// </summary>
    public interface ICloudManagement : ICloudManagementConsumerService, ICloudManagementNodeService, IServerAgentCloudProvider
    {
        /// <summary>
        /// Only members marked OperationContract become WCF operations. The methods declared here,
        /// including those taking an NHibernate ISession, can therefore be called in process only,
        /// not through the consumer service contract this interface inherits. This method lists the
        /// node factory ids the management layer can use.
        /// </summary>
        List<String> GetSupportedNodeFactoryIds();

        /// <summary>
        /// Uses the default instance type as configured in the capability configuration
        /// This instance type must support the new node creation, otherwise this method will error.
        /// </summary>
        CloudNodeProvision CreateNewNode(ISession session, CloudServiceData cloudServiceData, Dictionary<string, string> setupParameters);

        /// <summary>
        /// Allows specification of the instace type to use.
        /// </summary>
        CloudNodeProvision CreateNewNode(ISession session, CloudServiceData cloudServiceData, Dictionary<string, string> setupParameters, string instanceTypeId);

        /// <summary>
        /// Obtain the ip address list of all the active server agent instance types, regardless of type.
        /// </summary>
        List<ServerAgentInfo> GetActiveAgents();

        /// <summary>
        /// Returns the default instance type ID as per configuration
        /// </summary>
        string GetRecommendedInstanceTypeId(ISession session);

        /// <summary>
        /// Obtain the configuration for a known instance type
        /// </summary>
        /// <returns>NULL if the instance type is unknown</returns>
        InstanceManagerConfiguration GetInstanceConfiguration(string instanceTypeId);

        /// <summary>
        /// Helper function.
        /// Obtain a count of how many active agents the system has configured for the specified
        /// instance type. This count will also add the pending agentes not yet connected to the
        /// system.
        /// </summary>
        /// <returns>The amount of agents assigned to the instance type including pending assignments</returns>
        int GetNumberOfActiveAndPendingAgents(string instanceTypeId);
    }
    /// <summary>
    /// WCF contract for signalling a number of services
    /// </summary>
    [ServiceContract]
    public interface ICloudManagementConsumerService
    {
        /// <summary>
        /// Poll to ascertain the state of the service
        /// </summary>
        /// <returns>Status and any current active provisions</returns>
        [OperationContract]
        void GetServiceInformation(string capabilityId, string serviceId,
            out CloudServiceStatus serviceStatus, out List<CloudNodeProvision> activeProvisions,
            out List<CloudNodeProvision> creationFailedProvisions, out TimeSpan nextPoll);

        /// <summary>
        /// Called through parameter extractor to verify which node is matched current id
        /// Returns the node ids that match up the current system (if not votes to stop)
        /// </summary>
        /// <param name="nodeIds"></param>
        /// <returns>list of nodes that currently exist in the system</returns>
        [OperationContract]
        string[] VerifyCloudNodeInformation(string[] nodeIds);
    }
}
