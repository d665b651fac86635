/*
 * Describes an instance type with its capacity and free-form string parameters. The mapping uses
 * InstanceTypeId as the caller-assigned key and saves and deletes the capacity along with the
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.Database.NH;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [DataContract]
    public class InstanceManagerConfiguration
    {
        [DataMember]
        public virtual string InstanceTypeId { get; set; }
        [DataMember]
        public virtual CloudResourceUnit Capacity { get; set; }
        [DataMember]
        public virtual IDictionary<string, string> CustomParameters { get; set; }

        /// <summary>
        /// Starts with an empty capacity and no parameters, so neither member is null; the public
        /// constructor builds on this.
        /// </summary>
        protected InstanceManagerConfiguration()
        {
            Capacity = new CloudResourceUnit();
            CustomParameters = new Dictionary<string, string>();
        }

        public InstanceManagerConfiguration(string instanceTypeId):this()
        {
            InstanceTypeId = instanceTypeId;
        }
        
    }

    public class InstanceManagerConfigurationMapping : ClassMapping<InstanceManagerConfiguration>
    {
        public InstanceManagerConfigurationMapping()
        {
            Id(x => x.InstanceTypeId, idmap => idmap.Generator(Generators.Assigned));
            ManyToOne(x => x.Capacity, map => map.Cascade(NHibernate.Mapping.ByCode.Cascade.All));
            // The type arguments for the string-to-string dictionary are given to MapDictionary
            // explicitly.
            this.MapDictionary<InstanceManagerConfiguration, string, string>(x => x.CustomParameters, "CustomParameters");
        }
    }

    
}
