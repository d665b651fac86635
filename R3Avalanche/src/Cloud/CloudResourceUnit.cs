/*
 * Models an amount of cloud resources in four dimensions, inbound and outbound network bandwidth
 * in Kbps, processor, and memory in MB, and gives them capacity checks and arithmetic. Add,
 * Substract and Multiply change the unit in place, while the + and - operators work on a clone of
 * the left operand and leave both operands untouched. Equality and hashing cover only the four
 * amounts, never UniqueId, which serves the NHibernate mapping at the end that persists each unit
 * as its own row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using ProtoBuf;
using Remotion.Linq.Utilities;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [ProtoContract]
	[DataContract]
	public class CloudResourceUnit
	{
        [DataMember]
        [ProtoMember(1)]
        public virtual Guid UniqueId { get; set; }		
        
        [DataMember]
        [ProtoMember(2)]
        public virtual int NetworkInKbps { get; set; }
		
        [ProtoMember(3)]
        [DataMember]
        public virtual int NetworkOutKbps { get; set; }
		
        [DataMember]
        [ProtoMember(4)]
        public virtual int Processor { get; set; }
        
        [ProtoMember(5)]
        [DataMember]
        public virtual int MemoryInMB { get; set; }

		public CloudResourceUnit()
		{
			
		}

        /// <summary>
        /// Copies only the four amounts; UniqueId keeps its default Guid.Empty.
        /// </summary>
        public CloudResourceUnit(CloudResourceUnit resourceUnit)
            : this(resourceUnit.NetworkInKbps, resourceUnit.NetworkOutKbps, resourceUnit.Processor, resourceUnit.MemoryInMB)
        {
            
        }

        public CloudResourceUnit(int networkInKbps, int networkOutKbps, int processor, int memoryInMB)
            : this()
        {
            NetworkInKbps = networkInKbps;
            NetworkOutKbps = networkOutKbps;
            Processor = processor;
            MemoryInMB = memoryInMB;
        }

        /// <summary>
        /// This = left side, resources = right side. Checks if left side is greater than or equal to right side in every resource
        /// </summary>
        public virtual bool GreaterThan(CloudResourceUnit resources)
        {
            // Checks dimension by dimension and fails on the first one below the argument; equal
            // values pass. Example: (100,100,4,1024) against (100,50,2,2048) returns false at
            // memory although the other three pass.
            if (NetworkInKbps < resources.NetworkInKbps)
                return false;
            if (NetworkOutKbps < resources.NetworkOutKbps)
                return false;
            if (Processor < resources.Processor)
                return false;
            if (MemoryInMB < resources.MemoryInMB)
                return false;
            return true;
        }

        /// <summary>
        /// Returns a new unit with the same amounts but a default UniqueId, so changes to the copy
        /// never reach this instance.
        /// </summary>
        public virtual CloudResourceUnit Clone()
        {
            return new CloudResourceUnit(this);
        }

        public bool Equals(CloudResourceUnit obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Compares amounts only, so two persisted units with different UniqueId values but the
            // same numbers are equal.
            return obj.NetworkInKbps == NetworkInKbps &&
                   obj.NetworkOutKbps == NetworkOutKbps &&
                   obj.Processor == Processor &&
                   obj.MemoryInMB == MemoryInMB;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (CloudResourceUnit)) return false;
            return Equals((CloudResourceUnit) obj);
        }

        public override int GetHashCode()
        {
            // Combines the four amounts with the multiplier 397 in the same order Equals compares
            // them; unchecked lets the multiplication wrap instead of throwing when the code is
            // built with overflow checking.
            unchecked
            {
                var result = NetworkInKbps.GetHashCode();
                result = (result*397) ^ NetworkOutKbps.GetHashCode();
                result = (result*397) ^ Processor.GetHashCode();
                result = (result*397) ^ MemoryInMB.GetHashCode();
                return result;
            }
        }

        public static CloudResourceUnit operator +(CloudResourceUnit res1, CloudResourceUnit res2)
        {
            // Cloning first keeps res1 unchanged; a null res1 or res2 throws
            // NullReferenceException.
            var newUnit = res1.Clone();
            newUnit.Add(res2);
            return newUnit;
        }

        public static CloudResourceUnit operator -(CloudResourceUnit res1, CloudResourceUnit res2)
        {
            var newUnit = res1.Clone();
            newUnit.Substract(res2);
            return newUnit;
        }

        public void Multiply(int multiplier)
        {
            // Scales every dimension by the same factor, e.g. (100,50,2,512) times 3 gives
            // (300,150,6,1536); a zero or negative multiplier is accepted as is.
            NetworkInKbps = NetworkInKbps*multiplier;
            NetworkOutKbps = NetworkOutKbps * multiplier;
            MemoryInMB = MemoryInMB * multiplier;
            Processor = Processor * multiplier;
        }

        public void Substract(CloudResourceUnit unit)
        {
            // No lower bound is applied, so subtracting more than is present leaves negative
            // amounts that AssertValid rejects.
            NetworkInKbps = NetworkInKbps - unit.NetworkInKbps;
            NetworkOutKbps = NetworkOutKbps - unit.NetworkOutKbps;
            MemoryInMB = MemoryInMB - unit.MemoryInMB;
            Processor = Processor - unit.Processor;
        }

        public void Add(CloudResourceUnit unit)
        {
            NetworkInKbps = NetworkInKbps + unit.NetworkInKbps;
            NetworkOutKbps = NetworkOutKbps + unit.NetworkOutKbps;
            MemoryInMB = MemoryInMB + unit.MemoryInMB;
            Processor = Processor + unit.Processor;
        }

        public virtual void AssertValid()
        {
            // Checks network in, network out, memory, then processor, and throws for the first
            // negative value found; zero is allowed.
            if (NetworkInKbps < 0)
                throw new ArgumentEmptyException("Network in resource can't be negative");
            if (NetworkOutKbps < 0)
                throw new ArgumentEmptyException("Network out resource can't be negative");
            if (MemoryInMB < 0)
                throw new ArgumentEmptyException("Memory resource can't be negative");
            if (Processor < 0)
                throw new ArgumentEmptyException("Processor resource can't be negative");
        }

        public static List<string> GetEqProperties()
        {
            // Names the same four properties Equals compares, leaving out UniqueId.
            return new List<string>{"NetworkInKbps", "NetworkOutKbps", "Processor", "MemoryInMB"};
        }
	}

	public class CloudResourceUnitMap : ClassMapping<CloudResourceUnit>
	{
		public CloudResourceUnitMap()
		{
            // GuidComb assigns UniqueId on save; the four amounts map to plain columns.
            Id(x => x.UniqueId, idmap=>
                                      {
                                          idmap.Generator(NHibernate.Mapping.ByCode.Generators.GuidComb);
                                      });
            Property(x => x.NetworkInKbps);
            Property(x => x.NetworkOutKbps);
            Property(x => x.Processor);
            Property(x => x.MemoryInMB);
		}
	}
}
