/*
 * Defines a one-row metadata record that stores an integer schema hash, along with its NHibernate
 * by-code table mapping.
 */
using System;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace R3.Avalanche.Database.NH
{
    
    internal class InternalNHDBMetadata
    {
        public static readonly Guid SINGLETON_ID = Guid.Empty;

        public Guid SingletonId { get; set; }
        public int LastSchemaHash { get; set; }

        public InternalNHDBMetadata() {
            SingletonId = SINGLETON_ID;
        }
    }

    internal class InternalNHDBMetadataMap : ClassMapping<InternalNHDBMetadata>
    {
        public InternalNHDBMetadataMap() {
            Table("___internaldb___InternalNHDBMetadataMap");
            Id(x => x.SingletonId, map => {
                // With an Assigned generator, NHibernate never creates the id, so the row is keyed
                // by the Guid.Empty value that the constructor sets.
                map.Generator(Generators.Assigned);
            });
            Property(x => x.LastSchemaHash);
        }
    }
}
