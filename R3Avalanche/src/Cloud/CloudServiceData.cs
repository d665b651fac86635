/*
 * Holds a service's capability, settings, custom information, destroyed and garbage-collected
 * flags, status record and the services that use it. The public constructor copies the settings,
 * creates a fresh CloudServiceStatus keyed by a new GUID string and starts both flags false.
 * GetActiveNodeProvisionsForServiceData finds this service's node provisions by adding a
 * ServiceOwner restriction to CloudLogic.GetValidCloudNodeProvisions.
 */
using System;
using System.Collections.Generic;

using NHibernate;
using NHibernate.Criterion;

using ProtoBuf;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [ProtoContract]
    public class CloudServiceData
    {
        [ProtoMember(1)]
        public virtual string UniqueId { get; set; }

        [ProtoMember(2)]
        public virtual string CapabilityId { get; set; }

        [ProtoMember(3)]
        public virtual bool IsDestroyed { get; set; }

        [ProtoMember(4)]
        public virtual bool IsGarbageCollected { get; set; }

        [ProtoMember(5)]
        public virtual IDictionary<string, string> ServiceSettings { get; set; }

        [ProtoMember(6)]
        public virtual IDictionary<string, string> CustomInformation { get; set; }

        [ProtoMember(7)]
        public virtual string Description { get; set; }

        [ProtoMember(8)]
        public virtual CloudServiceStatus Status { get; set; }

        [ProtoMember(9)]
        public virtual IList<CloudServiceData> UsedBy { get; set; }

        /// <summary>
        /// Gives non-null collections to instances built without arguments and leaves Status null.
        /// </summary>
        protected CloudServiceData()
        {
            ServiceSettings = new Dictionary<string, string>();
            CustomInformation = new Dictionary<string, string>();
            UsedBy = new List<CloudServiceData>();
        }

        /// <summary>
        /// ServiceSettings is copied from serviceDescription, and null gives an empty map. UsedBy
        /// keeps the caller's list itself, so later changes to that list show up here.
        /// CustomInformation stays the empty map set by this().
        /// </summary>
        public CloudServiceData(string uniqueId,
                                string capabilityId,
                                string description,
                                Dictionary<string, string> serviceDescription,
                                List<CloudServiceData> usedByServices)
            : this()
        {
            UniqueId = uniqueId;
            CapabilityId = capabilityId;
            IsDestroyed = false;
            IsGarbageCollected = false;
            ServiceSettings = new Dictionary<string, string>(serviceDescription ?? new Dictionary<string, string>());
            Description = description;
            Status = new CloudServiceStatus(System.Guid.NewGuid().ToString());
            UsedBy = usedByServices ?? new List<CloudServiceData>();
        }

        /// <summary>
        /// The combined filter first adds ServiceOwner == this and then runs the caller's filter,
        /// if any, on the same criteria, so the caller's restrictions apply on top of the owner
        /// one. The "ServiceOwner" string must match the property mapped in CloudNodeProvisionMap.
        /// </summary>
        public virtual IList<CloudNodeProvision> GetActiveNodeProvisionsForServiceData(ISession session, System.Action<ICriteria> filter)
        {
            var combinedFilter = new System.Action<ICriteria>((criteria)
                                                                  =>
                                                                  {
                                                                      criteria.Add(Restrictions.Eq("ServiceOwner", this));

                                                                      if (filter != null)
                                                                      {
                                                                          filter(criteria);
                                                                      }
                                                                  });

            return CloudLogic.GetValidCloudNodeProvisions(session, combinedFilter);
        }
    }
}
