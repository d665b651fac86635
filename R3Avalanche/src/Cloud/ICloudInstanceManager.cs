using System;
using System.Collections.Generic;
using NHibernate;
using R3.Avalanche.Types;

namespace R3.Avalanche.Cloud
{
    #region interfaces
    /// <summary>
    /// Manages the life cycle of an instance that is capable of provisioning Agent Server's
    /// capable of running Cloud Nodes upon request
    /// </summary>
    public interface ICloudInstanceManager : IDisposable
    {
        #region life cycles scopes
        /// <summary>
        /// Takes a session factory rather than a session, so the manager can open sessions of its
        /// own.
        /// </summary>
        void Initialise(ISessionFactory cloudSessionFactory, ICapabilityProvider capabilityProvider, ICloudManagement cloudManagement, bool forceStateless);

        string ManagerId { get; }

        /// <summary>
        /// Support the dynamic creation of instances required to cover node agent needs
        /// </summary>
        bool SupportInstanceCreation { get; }
        /// <summary>
        /// Upper limit on instances; read it together with SupportInstanceCreation.
        /// </summary>
        int MaxInstances { get; }
        /// <summary>
        /// Runs in the caller's NHibernate session.
        /// </summary>
        void CreateNewInstance(ISession session, ServerAgentProvision provision);

        CloudResourceUnit GetInstanceCapacity();

        Dictionary<string, ParameterSpec<string>> CreateDefaultCustomParameters();

        void PerformPeriodicMaintenance();

        #endregion
    }
    #endregion
}
