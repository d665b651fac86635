/*
 * Holds a subscription record that links a profile to a product plan, with its external source,
 * type, expiry and notes, and maps it to the database with NHibernate. Owner and Plan are mapped
 * as many-to-one references, so a record's row holds keys to those entities rather than copies of
 * them.
 */
using R3.Avalanche.Database.NH;
using NHibernate.Mapping.ByCode.Conformist;
using System;
using NHibernate.Mapping.ByCode;
using NHibernate.SqlTypes;
using System.Linq.Expressions;

namespace R3.Avalanche.Server {
    public class SubscriptionRecord {
        public Guid InternalUniqueId {
            get;
            set;
        }

        public ProfileDBConfig Owner {
            get;
            set;
        }

        public SubscriptionForeignSource ForeignSource {
            get;
            set;
        }

        public string ForeignSourceId {
            get;
            set;
        }

        public SubscriptionRecordType SubscriptionType {
            get;
            set;
        }

        public ProductPlan Plan {
            get;
            set;
        }

        public DateTime ExpiryDate {
            get;
            set;
        }

        public string Notes {
            get;
            set;
        }

        public Boolean IsCancelled {
            get;
            set;
        }

        public DateTime CancellationDate {
            get;
            set;
        }

        public SubscriptionRecord() {

        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the same Owner and Plan objects, so changing
        /// one of those through the clone also changes it for the original.
        /// </summary>
        public SubscriptionRecord Clone() {

            return (SubscriptionRecord)this.MemberwiseClone();
        }
    }

    public class SubscriptionRecordMap : ClassMapping<SubscriptionRecord> {

        public SubscriptionRecordMap() {
            Id(x => x.InternalUniqueId, map => map.Generator(Generators.Guid));
            // NotNullable means a record cannot be saved without an Owner; Plan's mapping has no
            // such setting.
            ManyToOne<ProfileDBConfig>(x => x.Owner, map => { map.NotNullable(true); });
            Property(x => x.ForeignSource);
            Property(x => x.ForeignSourceId);
            Property(x => x.SubscriptionType);
            ManyToOne<ProductPlan>(x => x.Plan);
            Property(x => x.ExpiryDate);
            Property(x => x.Notes, map => {
                map.Length(1000);
            });
        }
    }
}
