/*
 * Defines a product plan with a string-to-string feature dictionary, plus the NHibernate by-code
 * mapping that stores it. New plans get time-ordered GUID keys from the mapping. Clone returns a
 * copy whose feature dictionary can be edited without affecting the original.
 */
using R3.Avalanche.Database.NH;
using NHibernate.Mapping.ByCode.Conformist;
using System;
using NHibernate.Mapping.ByCode;
using NHibernate.SqlTypes;
using System.Collections.Generic;

namespace R3.Avalanche.Server {
    [Serializable]
    public class ProductPlan {

        public virtual Guid UniqueId {
            get;
            set;
        }

        public virtual string Name {
            get;
            set;
        }

        public virtual string DisplayName {
            get;
            set;
        }

        public virtual string Description {
            get;
            set;
        }
        public virtual string StoreURL {
            get;
            set;
        }

        /// <summary>
        /// The constructor starts this empty so callers can add entries at once, though the setter
        /// can still assign null.
        /// </summary>
        public virtual IDictionary<string, string> Features {
            get;
            set;
        }

        public ProductPlan() {
            this.Features = new Dictionary<string, string>();
        }

        /// <summary>
        /// Features gets a new dictionary rather than the same reference, so edits to the clone's
        /// features stay on the clone; a null Features becomes an empty one.
        /// </summary>
        public ProductPlan Clone() {
            return new ProductPlan {
                UniqueId = UniqueId,
                Name = Name,
                DisplayName = DisplayName,
                Description = Description,
                StoreURL = StoreURL,
                Features = new Dictionary<string, string>(Features ?? new Dictionary<string, string>())
            };
        }
    }

    public class ProductPlanMap : ClassMapping<ProductPlan> {

        public ProductPlanMap() {
            Id(x => x.UniqueId, map => map.Generator(Generators.GuidComb));

            Property(x => x.Name, map => {
                // Both Name and DisplayName are unique, so two plans cannot share either value.
                map.Unique(true);     
                map.Length(450);
            });

            Property(x => x.DisplayName, map => {
                map.Unique(true);
                map.Length(450);
            });

            Property(x => x.Description);
            Property(x => x.StoreURL);
            NHibernateUtils.MapDictionary<ProductPlan, string, string>(this, x => x.Features, "Features");
        }
    }
}
