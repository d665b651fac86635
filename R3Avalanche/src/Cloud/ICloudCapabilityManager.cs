using System.Collections.Generic;
using NHibernate;

namespace R3.Avalanche.Cloud
{
    /// <summary>
    /// Meta for running an individual cloud service of a particular type.
    /// E.g. State, execution context,
    /// Typically fires off commands to remote machines to build the service.
    /// </summary>
    public interface ICloudCapabilityManager
    {
        string CapabilityId { get; }

        void Start(ICloudManagement cloudManagement, ICloudStorage cloudStorage, ICloudCustomFactory cloudCustomFactory);
        void Stop();

        /// <summary>
        /// Takes the caller's NHibernate ISession, so the work joins that session and any
        /// transaction open on it.
        /// </summary>
        void CreateCloudService(ISession session, CloudServiceData newCloudServiceData);

        /// <summary>
        /// nextPoll tells the caller when to ask again.
        /// </summary>
        void GetServiceInformation(ISession session, CloudServiceData serviceData,
            out IList<CloudNodeProvision> activeProvisions, out IList<CloudNodeProvision> creationFailedProvisions, out System.TimeSpan nextPoll);

        void ExecuteAtomicAction();
    }
}
