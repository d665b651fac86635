/*
 * Describes a reservation of some amount of a capability, identified by a nickname and capability
 * id and carrying string service settings, and maps it to the database with NHibernate, storing
 * those settings as a dictionary under the name SetupParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using R3.Avalanche.Database.NH;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [DataContract]
    public class CapabilityResourceReservation
    {
        [DataMember] public Guid UniqueId { get; set; }

        [DataMember] public string Nickname { get; set; }

        [DataMember] public string CapabilityId { get; set; }

        [DataMember]
        public IDictionary<string, string> ServiceSettings { get; set; }

        [DataMember] public int Amount { get; set; }

        /// <summary>
        /// Starts ServiceSettings as an empty dictionary so instances made without the public
        /// constructor still have one.
        /// </summary>
        protected CapabilityResourceReservation()
        {
            ServiceSettings = new Dictionary<string, string>();
        }

        public CapabilityResourceReservation(string nickname, string capabilityId, int amount,
            IDictionary<string, string> serviceSettings)
            : this()
        {
            Nickname = nickname;
            CapabilityId = capabilityId;
            // Copies the caller's settings into a new dictionary so later changes on either side
            // are not shared; a null argument gives an empty dictionary.
            ServiceSettings = new Dictionary<string, string>(serviceSettings ?? new Dictionary<string, string>());
            Amount = amount;
        }
    }

    public class CapabilityResourceReservationMap : NHibernate.Mapping.ByCode.Conformist.ClassMapping<CapabilityResourceReservation>
    {
        public CapabilityResourceReservationMap()
        {
            // UniqueId is filled by the GuidComb generator when the reservation is saved, while
            // Nickname and CapabilityId are required columns.
            Id(x => x.UniqueId, idmap =>
            {
                idmap.Generator(NHibernate.Mapping.ByCode.Generators.GuidComb);
            });
            Property(x => x.Nickname, map =>
            {
                map.NotNullable(true);
            });
            Property(x => x.CapabilityId, map =>
            {
                map.NotNullable(true);
                map.Index("idx__CapabilityResourceReservation_CapabilityId");
                // CapabilityId is indexed, and its length is capped at
                // NHibernateUtils.MaxStringLengthForIndexedColumn.
                map.Length(NHibernateUtils.MaxStringLengthForIndexedColumn);
            });
            this.MapDictionary(x => x.ServiceSettings, "SetupParameters");
            Property(x => x.Amount);
        }
    }
}
