/*
 * Relay capability manager that sets the base class flags to ignore memory nodes when possible and
 * to allow dynamic scaling, and picks its poll interval from its provisions.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Cloud.CloudComponents;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Cloud.RelayEngine {

    public class RelayCapabilityManager : StandardCapabilityManagerBase
    {
        public override string CapabilityId { get { return RelayCustomFactory.CAPABILITY_ID; } }

        protected override bool ignoreMemoryNodesWhenPossible { get { return true; } }
        protected override bool allowDynamicScaling { get { return true; } }

        protected override TimeSpan getConsumerPollInterval(IList<CloudNodeProvision> usedProvisions)
        {
            // Polls every 30 seconds only when there is at least one provision and every provision
            // has an existing node. No provisions, or three provisions with one still lacking a
            // node, give a one-second interval.
            if (usedProvisions.Count > 0 &&
                StructureUtils.FindFirst(usedProvisions, prov => prov.ExistingNode == null) == null)
            {
                return TimeSpan.FromSeconds(30);     // we are finished, we will sleep for a long time
            }

            return TimeSpan.FromSeconds(1);
        }
    }
}
