/*
 * Snapshot of one agent's resource usage at one moment: CPU, memory and network figures plus the
 * node records involved. It serves both as a WCF data contract and as an NHibernate entity through
 * the mapping class below.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.Database.NH;
using System;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [DataContract]
    public class UtilisationLog
    {
        [DataMember]
        public Guid UniqueId { get; set; }

        [DataMember]
        public string AgentId { get; set; }

        [DataMember]
        public IList<CloudNodeInformation> NodeInformations { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public double CPUValue { get; set; }

        [DataMember]
        public double CPUMaxValue { get; set; }

        [DataMember]
        public double MemoryValue { get; set; }

        [DataMember]
        public double MemoryMaxValue { get; set; }

        [DataMember]
        public double NetworkInValue { get; set; }

        [DataMember]
        public double NetworkOutValue { get; set; }

        /// <summary>
        /// Parameterless constructor needed by NHibernate; it starts with an empty node list, so
        /// the collection is not null after construction.
        /// </summary>
        protected UtilisationLog()
        {
            NodeInformations = new List<CloudNodeInformation>();
        }

        public UtilisationLog
            (
            string agentId, 
            IList<CloudNodeInformation> nodeInformations, 
            DateTime timestamp, 
            double cpuValue, 
            double cpuMaxValue,
            double memoryValue, 
            double memoryMaxValue,
            double networkInValue,
            double networkOutValue)
            : this()
        {
            AgentId = agentId;
            // Copies into a new list so later changes to the caller's list do not reach the log; a
            // null argument gives an empty list.
            NodeInformations = new List<CloudNodeInformation>(nodeInformations ?? new List<CloudNodeInformation>());
            Timestamp = timestamp;
            CPUValue = cpuValue;
            CPUMaxValue = cpuMaxValue;
            MemoryValue = memoryValue;
            MemoryMaxValue = memoryMaxValue;
            NetworkInValue = networkInValue;
            NetworkOutValue = networkOutValue;
        }

       
        
    }

    #region NHibernate Mapping
    public class UtilisationLogMapping : ClassMapping<UtilisationLog>
    {
        public UtilisationLogMapping()
        {

            // GuidComb assigns UniqueId on save, which is why no constructor sets it.
            Id(x => x.UniqueId, idmap => idmap.Generator(Generators.GuidComb));
            Property(x => x.AgentId, map =>
            {
                map.Index("__idx_utilisationlog_agentId");
                // The length comes from NHibernateUtils, so the indexed column stays within the
                // limit that helper defines for indexed strings.
                map.Length(NHibernateUtils.MaxStringLengthForIndexedColumn);
            });
            // The node records are mapped as a collection through the shared helper, under the
            // name "NodeInformations", rather than as a plain property.
            NHibernateUtils.MapBag<UtilisationLog, CloudNodeInformation>(this, x => x.NodeInformations, "NodeInformations");
        
            Property(x => x.Timestamp);
            Property(x => x.CPUValue);
            Property(x => x.CPUMaxValue);
            Property(x => x.MemoryValue);
            Property(x => x.MemoryMaxValue);
            Property(x => x.NetworkInValue);
            Property(x => x.NetworkOutValue);
        }
    }
    #endregion
}
