/*
 * Serializable snapshot of one cloud node's state, sendable through protobuf-net, DataContract or
 * binary serialization. CloudNode.GetNodeInformation builds it. The copy constructor gives the
 * copy its own CustomInformation dictionary, and equality and hashing compare by value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud
{
	/// <summary>
	/// This object contains all information that is needed to access a cloud agent - we want to keep this independent of implementation specific objects 
	/// </summary>
	[Serializable]
	[ProtoContract]
	[DataContract]
	public class CloudNodeInformation
	{
	    /// <summary>
	    /// ProtoMember tags identify fields on the wire; renumbering them breaks reading existing
	    /// data.
	    /// </summary>
	    [ProtoMember(1)]
	    [DataMember]
	    public virtual string AgentId { get; set; }
		[ProtoMember(2)]
	    [DataMember]
	    public virtual string AgentIP { get; set; }
		[ProtoMember(3)]
	    [DataMember]
	    public virtual IDictionary<string, string> CustomInformation { get; set; }
		[ProtoMember(4)]
	    [DataMember]
	    public virtual bool IsDestroyed { get; set; }
		[ProtoMember(5)]
	    [DataMember]
	    public virtual string InstanceTypeId { get; set; }
		[ProtoMember(6)]
	    [DataMember]
	    public virtual string CapabilityId { get; set; }

		[ProtoMember(7)]
        [DataMember]
        public virtual Guid RelatedProvisionId { get; set; }
		[ProtoMember(8)]
        [DataMember]
        public virtual string Status { get; set; }

		[ProtoMember(9)]
		[DataMember]
		public virtual string InitMessage { get; set; }

		[ProtoMember(10)]
		[DataMember]
		public virtual ServerAgentInfo Parent { get; set; }

		[ProtoMember(11)]
		[DataMember]
		public virtual DateTime NodeValidUntil { get; set; }

	    /// <summary>
	    /// Parameterless constructor for the serializers; it starts CustomInformation as an empty
	    /// dictionary.
	    /// </summary>
	    protected CloudNodeInformation()
	    {
	        this.CustomInformation = new Dictionary<string, string>();
	    }

	    /// <summary>
	    /// Copies the dictionary, so edits to one instance's CustomInformation do not affect the
	    /// other; Parent is shared by reference.
	    /// </summary>
	    public CloudNodeInformation(CloudNodeInformation nodeInformation) : this(
	        nodeInformation.AgentId, nodeInformation.AgentIP, nodeInformation.Status, new Dictionary<string, string>(nodeInformation.CustomInformation), nodeInformation.InstanceTypeId, nodeInformation.CapabilityId, nodeInformation.RelatedProvisionId, nodeInformation.IsDestroyed, nodeInformation.InitMessage, nodeInformation.Parent, nodeInformation.NodeValidUntil) {
	    }

	    /// <summary>
	    /// The parameter order differs from the property order: status comes before
	    /// customInformation, and nodeManagerUniqueId is stored as InstanceTypeId.
	    /// </summary>
	    public CloudNodeInformation(string agentId, string agentIP, string status, IDictionary<string, string> customInformation, string nodeManagerUniqueId, string capabilityId, Guid relatedProvisionId, bool isDestroyed, string initMessage, ServerAgentInfo parent, DateTime nodeValidUntil)
		{
			this.AgentId = agentId;
			this.AgentIP = agentIP;
			// Null becomes an empty dictionary, so Equals and GetHashCode see a non-null value
			// after construction.
			this.CustomInformation = customInformation ?? new Dictionary<string, string>();
            this.Status = status;
			this.InstanceTypeId = nodeManagerUniqueId;
			this.CapabilityId = capabilityId;
		    this.RelatedProvisionId = relatedProvisionId;
			this.IsDestroyed = isDestroyed;
			this.InitMessage = initMessage;
			this.Parent = parent;
			this.NodeValidUntil = nodeValidUntil;
		}

		/// <summary>
		/// CustomInformation is compared by its entries, so a copy equals its source. Parent is not
		/// compared.
		/// </summary>
		protected bool Equals(CloudNodeInformation other)
		{
			return string.Equals(AgentId, other.AgentId) 
				&& string.Equals(AgentIP, other.AgentIP) 
				&& StructureUtils.IsDictionaryEquals(CustomInformation, other.CustomInformation) 
				&& IsDestroyed.Equals(other.IsDestroyed) 
				&& string.Equals(InstanceTypeId, other.InstanceTypeId) 
				&& string.Equals(CapabilityId, other.CapabilityId) 
				&& RelatedProvisionId.Equals(other.RelatedProvisionId) 
				&& string.Equals(Status, other.Status) 
                && string.Equals(InitMessage, other.InitMessage)
                && NodeValidUntil.Equals(other.NodeValidUntil);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) { return false; }
			if (ReferenceEquals(this, obj)) { return true; }
			// Exact type match: an instance of a derived type never equals a base instance, even
			// when all fields are equal.
			if (obj.GetType() != this.GetType()) { return false; }
			return Equals((CloudNodeInformation)obj);
		}

		public override int GetHashCode()
		{
			// unchecked lets the multiply-by-397-and-XOR steps wrap on overflow instead of
			// throwing.
			unchecked
			{
				var hashCode = (AgentId != null ? AgentId.GetHashCode() : 0);
				hashCode = (hashCode*397) ^ (AgentIP != null ? AgentIP.GetHashCode() : 0);
				// Only the entry count is hashed. This keeps the hash consistent with the
				// entry-wise Equals, because dictionaries with equal entries have equal counts;
				// Parent is left out here as in Equals.
				hashCode = (hashCode*397) ^ (CustomInformation != null ? CustomInformation.Count : 0);
				hashCode = (hashCode*397) ^ (IsDestroyed.GetHashCode());
				hashCode = (hashCode*397) ^ (InstanceTypeId != null ? InstanceTypeId.GetHashCode() : 0);
				hashCode = (hashCode*397) ^ (CapabilityId != null ? CapabilityId.GetHashCode() : 0);
				hashCode = (hashCode*397) ^ (RelatedProvisionId.GetHashCode());
				hashCode = (hashCode*397) ^ (Status != null ? Status.GetHashCode() : 0);
				hashCode = (hashCode*397) ^ (InitMessage != null ? InitMessage.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (NodeValidUntil.GetHashCode());
				return hashCode;
			}
		}
	}
}
