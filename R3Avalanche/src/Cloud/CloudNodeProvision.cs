/*
 * Describes one node provision request: the instance type and capability asked for, setup
 * parameters, the resource unit it uses, its owning CloudServiceData and its shutdown bookkeeping
 * (request flag, last request time, idle delay). Both public constructors funnel into one private
 * constructor. That constructor first runs the protected parameterless one for defaults, then sets
 * every field and takes its own copies of the setup dictionary and the resource unit. Equals and
 * GetHashCode cover all fifteen properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using NHibernate;

using ProtoBuf;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [ProtoContract]
    [DataContract]
    public class CloudNodeProvision
    {
        [ProtoMember(1)]
        [DataMember]
        public virtual Guid ProvisionId { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public virtual CloudNodeInformation ExistingNode { get; set; }

        [ProtoMember(3)]
        [DataMember]
        public virtual DateTime CreatedOn { get; set; }

        [ProtoMember(4)]
        [DataMember]
        public virtual string InstanceTypeId { get; set; }

        [ProtoMember(5)]
        [DataMember]
        public virtual string CapabilityId { get; set; }

        [ProtoMember(6)]
        [DataMember]
        public virtual IDictionary<string, string> SetupParameter { get; set; }

        [ProtoMember(7)]
        [DataMember]
        public virtual bool ShutdownRequested { get; set; }

        [ProtoMember(8)]
        [DataMember]
        public virtual CloudResourceUnit UsedCloudResource { get; set; }

        [ProtoMember(9)]
        [DataMember]
        public virtual string CreationFailureMessage { get; set; }

        [ProtoMember(10)]
        [DataMember]
        public virtual DateTime LastRequestedTime { get; set; }

        [ProtoMember(11)]
        [DataMember]
        public virtual TimeSpan ShutdownDelayAfterLastUsageTime { get; set; }

        [ProtoMember(12)]
        [DataMember]
        public virtual CloudServiceData ServiceOwner { get; set; }

        /// <summary>
        /// Container, LastShutdownRequested and IsGarbageCollected have no ProtoMember or
        /// DataMember attribute, so ProtoBuf and DataContract serialization leave them out, yet the
        /// copy constructor copies them and Equals compares them.
        /// </summary>
        public virtual ServerAgentProvision Container { get; set; }

        public virtual DateTime LastShutdownRequested { get; set; }

        public virtual bool IsGarbageCollected { get; set; }

        /// <summary>
        /// Sets non-null defaults so that an instance built without arguments has an empty
        /// SetupParameter and a fresh CloudResourceUnit.
        /// </summary>
        protected CloudNodeProvision()
        {
            SetupParameter = new Dictionary<string, string>();
            UsedCloudResource = new CloudResourceUnit();
        }

        /// <summary>
        /// Builds a new, unsaved request. ProvisionId stays Guid.Empty for the GuidComb generator
        /// in CloudNodeProvisionMap to fill on save, and CreatedOn is the current UTC time.
        /// ExistingNode, CreationFailureMessage and Container start null, ShutdownRequested and
        /// IsGarbageCollected start false, and both LastRequestedTime and LastShutdownRequested
        /// start at DateTime.MinValue.
        /// </summary>
        public CloudNodeProvision(string instanceTypeId, string capabilityId,
            Dictionary<string, string> serviceDescription,
            CloudResourceUnit usedCloudResource,
            CloudServiceData serviceOwner,
            TimeSpan shutdownDelayAfterLastUsageTime)
            : this(Guid.Empty, null, DateTime.UtcNow, instanceTypeId, capabilityId, serviceDescription, false,
                   usedCloudResource, null, null, serviceOwner, DateTime.MinValue, false, DateTime.MinValue, shutdownDelayAfterLastUsageTime)
        {
        }

        /// <summary>
        /// Copies another provision. ExistingNode becomes its own CloudNodeInformation copy or
        /// stays null, SetupParameter and UsedCloudResource get new instances, and Container and
        /// ServiceOwner keep the source's references. A null other throws NullReferenceException on
        /// the first member read.
        /// </summary>
        public CloudNodeProvision(CloudNodeProvision other)
            : this(other.ProvisionId,
                   other.ExistingNode != null ? new CloudNodeInformation(other.ExistingNode) : null,
                   other.CreatedOn, other.InstanceTypeId, other.CapabilityId, other.SetupParameter,
                   other.ShutdownRequested, other.UsedCloudResource, other.CreationFailureMessage,
                   other.Container,
                   other.ServiceOwner,
                   other.LastShutdownRequested,
                   other.IsGarbageCollected,
                   other.LastRequestedTime,
                   other.ShutdownDelayAfterLastUsageTime)
        {
        }

        /// <summary>
        /// Runs after this() has set the defaults, so the default dictionary and resource unit are
        /// replaced, not merged.
        /// </summary>
        private CloudNodeProvision(Guid provisionId, CloudNodeInformation existingNode, DateTime createdOn, string instanceTypeId, string capabilityId,
                                   IDictionary<string, string> setupParameter, bool shutdownRequested,
            CloudResourceUnit usedCloudResource,
            string creationFailureMessage,
            ServerAgentProvision container,
            CloudServiceData serviceOwner,
            DateTime lastShutdownRequested,
            bool isGarbageCollected,
            DateTime lastRequestedTime,
            TimeSpan shutdownDelayAfterLastUsageTime)
            : this()
        {
            ProvisionId = provisionId;
            ExistingNode = existingNode;
            CreatedOn = createdOn;
            InstanceTypeId = instanceTypeId;
            CapabilityId = capabilityId;
            // Takes a private copy, so later changes to the caller's dictionary do not reach this
            // provision; passing null leaves SetupParameter empty with Count 0.
            SetupParameter = new Dictionary<string, string>(setupParameter ?? new Dictionary<string, string>());
            ShutdownRequested = shutdownRequested;
            // Builds a separate CloudResourceUnit from the argument, so this provision never
            // shares the caller's instance.
            UsedCloudResource = new CloudResourceUnit(usedCloudResource);
            CreationFailureMessage = creationFailureMessage;
            Container = container;
            ServiceOwner = serviceOwner;
            LastShutdownRequested = lastShutdownRequested;
            IsGarbageCollected = isGarbageCollected;
            LastRequestedTime = lastRequestedTime;
            ShutdownDelayAfterLastUsageTime = shutdownDelayAfterLastUsageTime;
        }

        #region Equals/gethashcode

        /// <summary>
        /// Compares every property; reference-typed members go through static Equals, so two nulls
        /// count as equal and otherwise the member's own Equals decides.
        /// </summary>
        protected bool Equals(CloudNodeProvision other)
        {
            return ProvisionId.Equals(other.ProvisionId)
                   && Equals(ExistingNode, other.ExistingNode)
                   && CreatedOn.Equals(other.CreatedOn)
                   && string.Equals(InstanceTypeId, other.InstanceTypeId)
                   && string.Equals(CapabilityId, other.CapabilityId)
                   && Equals(SetupParameter, other.SetupParameter)
                   && ShutdownRequested.Equals(other.ShutdownRequested)
                   && Equals(UsedCloudResource, other.UsedCloudResource)
                   && string.Equals(CreationFailureMessage, other.CreationFailureMessage)
                   && LastRequestedTime.Equals(other.LastRequestedTime)
                   && ShutdownDelayAfterLastUsageTime.Equals(other.ShutdownDelayAfterLastUsageTime)
                   && Equals(Container, other.Container)
                   && Equals(ServiceOwner, other.ServiceOwner)
                   && LastShutdownRequested.Equals(other.LastShutdownRequested)
                   && IsGarbageCollected.Equals(other.IsGarbageCollected);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance even when all fields match.
            if (obj.GetType() != GetType()) return false;
            return Equals((CloudNodeProvision)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 chain wrap on overflow instead of throwing. Each
            // step scales the running value and XORs in the next property's hash, and null members
            // add 0; for example, a running value of 1 followed by a null ExistingNode gives 1 *
            // 397 ^ 0 = 397.
            unchecked
            {
                var hashCode = ProvisionId.GetHashCode();
                hashCode = (hashCode * 397) ^ (ExistingNode != null ? ExistingNode.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ CreatedOn.GetHashCode();
                hashCode = (hashCode * 397) ^ (InstanceTypeId != null ? InstanceTypeId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CapabilityId != null ? CapabilityId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SetupParameter != null ? SetupParameter.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ShutdownRequested.GetHashCode();
                hashCode = (hashCode * 397) ^ (UsedCloudResource != null ? UsedCloudResource.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CreationFailureMessage != null ? CreationFailureMessage.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ LastRequestedTime.GetHashCode();
                hashCode = (hashCode * 397) ^ ShutdownDelayAfterLastUsageTime.GetHashCode();
                hashCode = (hashCode * 397) ^ (Container != null ? Container.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ServiceOwner != null ? ServiceOwner.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ LastShutdownRequested.GetHashCode();
                hashCode = (hashCode * 397) ^ IsGarbageCollected.GetHashCode();
                return hashCode;
            }
        }

        #endregion
    }
}
