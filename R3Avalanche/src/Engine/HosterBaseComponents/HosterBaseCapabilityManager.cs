/*
 * Capability manager for hosted single-node services. Nodes take their setup parameters straight
 * from the service settings and dynamic scaling is off. The consumer poll slows down once the node
 * has published custom information, and a service whose provisions have all failed is marked
 * destroyed.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Cloud;
using R3.Avalanche.Cloud.CloudComponents;
using NHibernate;

namespace R3.Avalanche.Engine.HosterBaseComponents
{
    public abstract class HosterBaseCapabilityManager : StandardCapabilityManagerBase
    {
        /// <summary>
        /// Provide default parameters for creating a nodes service
        /// </summary>
        /// <returns></returns>
        protected override IDictionary<string, string> getDefaultNewNodeSetupParameters(ISession session, CloudServiceData serviceData)
        {
            return serviceData.ServiceSettings;
        }

        protected override bool allowDynamicScaling
        {
            get
            {
                return false;
            }
        }

        protected override TimeSpan getConsumerPollInterval(IList<CloudNodeProvision> provisions)
        {
            // The consumer is polled every second until the first provision's node reports any
            // custom information. After that the interval becomes one day.
            if (provisions.Count > 0)
            {
                var existingNodeInfo = provisions[0].ExistingNode;
                if (existingNodeInfo != null && existingNodeInfo.CustomInformation.Count > 0)
                {
                    // no need for post-first-success calls
                    return TimeSpan.FromDays(1);
                }
            }

            return TimeSpan.FromSeconds(1);
        }

        public override void GetServiceInformation(ISession session, CloudServiceData serviceData, out IList<CloudNodeProvision> activeProvisions, out IList<CloudNodeProvision> creationFailedProvisions, out TimeSpan nextPoll)
        {
            base.GetServiceInformation(session, serviceData, out activeProvisions, out creationFailedProvisions, out nextPoll);

            // Only failures with no active provision mark the service destroyed. A mix of failed
            // and active provisions leaves it in place.
            if (creationFailedProvisions.Count > 0 && activeProvisions.Count == 0)
            {
                // if all we have is creation failures - destroy
                serviceData.IsDestroyed = true;
            }
        }
    }
}
