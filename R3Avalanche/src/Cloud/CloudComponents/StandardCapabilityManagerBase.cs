/*
 * Gives CapabilityManagerBase a standard sizing policy. The required node count comes from
 * CloudLogic and the service settings, and ensureNumberNodeProvisions brings the provisions to
 * that count. Sizing runs at service creation and, only when allowDynamicScaling is true, again on
 * each refresh. Otherwise RequireRefreshService is false and ExecuteAtomicAction skips this
 * capability entirely.
 */
using System;
using System.Collections.Generic;
using NHibernate;

namespace R3.Avalanche.Cloud.CloudComponents
{
    public abstract class StandardCapabilityManagerBase : CapabilityManagerBase
    {
        protected abstract bool allowDynamicScaling { get; }

        protected abstract TimeSpan getConsumerPollInterval(IList<CloudNodeProvision> usedProvisions);

        public override void CreateCloudService(ISession session, CloudServiceData newCloudServiceData)
        {
            performNodeAdjustment(session, newCloudServiceData);
        }

        /// <summary>
        /// Uses the same getUsedNodes selection as performNodeAdjustment, so the reported active
        /// list is the set being sized. The consumer poll interval is derived from that list.
        /// </summary>
        public override void GetServiceInformation(ISession session, CloudServiceData serviceData, out IList<CloudNodeProvision> activeProvisions, out IList<CloudNodeProvision> creationFailedProvisions, out TimeSpan nextPoll)
        {
            activeProvisions = getUsedNodes(session, serviceData, ignoreMemoryNodesWhenPossible);
            creationFailedProvisions = getCreationFailedNodes(session, serviceData);
            nextPoll = getConsumerPollInterval(activeProvisions);
        }

        public override bool RequireRefreshService
        {
            get { return allowDynamicScaling; }
        }

        protected override void refreshService(ISession session, CloudServiceData data)
        {
            //recalculate how many nodes required

            if (!allowDynamicScaling) return;

            performNodeAdjustment(session, data);

            base.refreshService(session, data);
        }

        /// <summary>
        /// Passes the subclass's memory-node preference and default setup parameters through, so
        /// both creation and refresh size the service the same way.
        /// </summary>
        private void performNodeAdjustment(ISession session, CloudServiceData serviceData)
        {
            int nodesRequired = getNumberOfNodesRequired(session, serviceData);

            ensureNumberNodeProvisions(session, serviceData, nodesRequired, ignoreMemoryNodesWhenPossible, getDefaultNewNodeSetupParameters(session, serviceData));
        }

        /// <summary>
        /// The resource unit that CloudLogic outputs is discarded; only the node count is used.
        /// Override this to size the service differently.
        /// </summary>
        protected virtual int getNumberOfNodesRequired(ISession session, CloudServiceData serviceData)
        {
            CloudResourceUnit resourceUnit;
            return CloudLogic.GetNumberOfNodesRequired(session, cloudCustomFactory, serviceData.ServiceSettings, out resourceUnit);
        }

        protected virtual IDictionary<String, String> getDefaultNewNodeSetupParameters(ISession session, CloudServiceData serviceData)
        {
            return new Dictionary<String, String>();
        }

        /// <summary>
        /// When overridden to true, both sizing and reporting prefer non-memory nodes, falling back
        /// as getUsedNodes does.
        /// </summary>
        protected virtual bool ignoreMemoryNodesWhenPossible { get { return false; } }
    }
}
