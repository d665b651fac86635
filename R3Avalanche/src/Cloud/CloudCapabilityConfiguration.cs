/*
 * Holds the settings for one cloud capability in two forms. CloudCapabilityConfigurationSpec wraps
 * each preference and per-activity entry in a ParameterSpec, while CloudCapabilityConfiguration
 * holds the plain values. CreateConfiguration turns a spec into a configuration by unwrapping each
 * ParameterSpec's Value. A configuration can be copied with Clone, and OverrideConfiguration lays
 * another configuration's values over it. CloudCapabilityConfigurationMap stores the configuration
 * through NHibernate, with CapabilityId as the key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.Database.NH;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [DataContract]
    public class CloudCapabilityConfigurationSpec
    {
        #region Get/Set


        [DataMember]
        public virtual string CapabilityId { get; set; }

        [DataMember]
        public virtual int MaximumNumberNodes { get; set; }

        [DataMember]
        public virtual CloudResourceUnit MaxResourceConsumptionPerNode { get; set; }

        [DataMember]
        public virtual TimeSpan ShutdownDelayAfterLastUsageTime { get; set; }

        [DataMember]
        public virtual IDictionary<string, ParameterSpec<string>> GlobalServicePreferences { get; set; }

        [DataMember]
        public virtual IDictionary<string, ParameterSpec<CloudResourceUnit>> ResourceConsumptionPerActivity { get; set; } 
        #endregion

        /// <summary>
        /// Sets nothing, so MaxResourceConsumptionPerNode and both dictionaries stay null until
        /// they are assigned. CreateConfiguration needs all three to be set.
        /// </summary>
        public CloudCapabilityConfigurationSpec()
        {
        }

        /// <summary>
        /// Starts both dictionaries empty; the caller adds entries afterwards.
        /// </summary>
        public CloudCapabilityConfigurationSpec(string capabilityId, int maximumNumberNodes, CloudResourceUnit maxResourceConsumptionPerNode, TimeSpan shutdownDelayAfterLastUsageTime)
        {
            CapabilityId = capabilityId;
            MaximumNumberNodes = maximumNumberNodes;
            MaxResourceConsumptionPerNode = maxResourceConsumptionPerNode;
            GlobalServicePreferences = new Dictionary<string, ParameterSpec<string>>();
            ResourceConsumptionPerActivity = new Dictionary<string, ParameterSpec<CloudResourceUnit>>();
            ShutdownDelayAfterLastUsageTime = shutdownDelayAfterLastUsageTime;
        }

        /// <summary>
        /// Builds a configuration from the spec's current contents. The result gets a Clone of the
        /// per-node resource unit and, under the same key, only each ParameterSpec's Value. For
        /// example, a GlobalServicePreferences entry "mode" whose spec Value is "fast" becomes
        /// "mode" → "fast" in the result.
        /// </summary>
        public CloudCapabilityConfiguration CreateConfiguration()
        {
            var configuration = new CloudCapabilityConfiguration(CapabilityId, MaximumNumberNodes, MaxResourceConsumptionPerNode.Clone(), ShutdownDelayAfterLastUsageTime);
            GlobalServicePreferences.Foreach(pair=>configuration.GlobalServicePreferences[pair.Key]=pair.Value.Value);
            ResourceConsumptionPerActivity.Foreach(pair => configuration.ResourceConsumptionPerActivity[pair.Key] = pair.Value.Value);
            return configuration;
        }
    }


    [Serializable]
    [DataContract]
    public class CloudCapabilityConfiguration
    {
        
        [DataMember]
        public virtual string CapabilityId
        {
            get;
            set;
        }


        [DataMember]
        public virtual int MaximumNumberNodes
        {
            get;
            set;
        }


        [DataMember]
        public virtual TimeSpan ShutdownDelayAfterLastUsageTime
        {
            get;
            set;
        }

        
        [DataMember]
        public virtual CloudResourceUnit MaxResourceConsumptionPerNode
        {
            get;
            set;
        }
        
        [DataMember]
        public virtual IDictionary<string, string> GlobalServicePreferences { get; set; }

        
        [DataMember]
        public virtual IDictionary<string, CloudResourceUnit> ResourceConsumptionPerActivity { get; set; } 

        /// <summary>
        /// Creates an empty per-node resource unit and empty dictionaries, so no member is null.
        /// The public constructor and Clone both start from here.
        /// </summary>
        protected CloudCapabilityConfiguration()
        {
            MaxResourceConsumptionPerNode = new CloudResourceUnit();
            GlobalServicePreferences = new Dictionary<string, string>();
            ResourceConsumptionPerActivity = new Dictionary<string, CloudResourceUnit>();
        }

        public CloudCapabilityConfiguration(string capabilityId, int maximumNumberNodes, CloudResourceUnit maxResourceConsumptionPerNode, TimeSpan shutdownDelayAfterLastUsageTime)
            : this()
        {
            CapabilityId = capabilityId;
            MaximumNumberNodes = maximumNumberNodes;
            MaxResourceConsumptionPerNode = maxResourceConsumptionPerNode;
            ShutdownDelayAfterLastUsageTime = shutdownDelayAfterLastUsageTime;
        }

        /// <summary>
        /// Copies the dictionaries into new ones, so adding or removing keys in the clone leaves
        /// the original untouched. MaxResourceConsumptionPerNode and the CloudResourceUnit values
        /// inside ResourceConsumptionPerActivity are still the same objects in both.
        /// </summary>
        public virtual CloudCapabilityConfiguration Clone()
        {
            var clone = new CloudCapabilityConfiguration
            {
                CapabilityId = CapabilityId,
                MaximumNumberNodes = MaximumNumberNodes,
                ShutdownDelayAfterLastUsageTime = ShutdownDelayAfterLastUsageTime,
                MaxResourceConsumptionPerNode = MaxResourceConsumptionPerNode,
                GlobalServicePreferences = new Dictionary<string, string>(GlobalServicePreferences),
                ResourceConsumptionPerActivity = new Dictionary<string, CloudResourceUnit>(ResourceConsumptionPerActivity)
            };
            return clone;
        }

        /// <summary>
        /// Keeps CapabilityId and replaces the three scalar settings. It merges the dictionaries
        /// key by key: keys in customConfiguration overwrite, and other keys stay. For example, own
        /// preferences {a:1, b:2} overridden by {b:3} end up as {a:1, b:3}. The resource unit is
        /// taken by reference from customConfiguration.
        /// </summary>
        public void OverrideConfiguration(CloudCapabilityConfiguration customConfiguration)
        {
            MaximumNumberNodes = customConfiguration.MaximumNumberNodes;
            ShutdownDelayAfterLastUsageTime = customConfiguration.ShutdownDelayAfterLastUsageTime;
            MaxResourceConsumptionPerNode = customConfiguration.MaxResourceConsumptionPerNode;
            customConfiguration.GlobalServicePreferences.Foreach(pair=>GlobalServicePreferences[pair.Key] = pair.Value);
            customConfiguration.ResourceConsumptionPerActivity.Foreach(pair=>ResourceConsumptionPerActivity[pair.Key] = pair.Value);
        }
    }

    public class CloudCapabilityConfigurationMap : ClassMapping<CloudCapabilityConfiguration>
    {
        public CloudCapabilityConfigurationMap()
        {
            // With the assigned generator, CapabilityId must be set before saving; NHibernate does
            // not create it.
            Id(x => x.CapabilityId, idmap => idmap.Generator(Generators.Assigned));
            Property(x => x.MaximumNumberNodes);
            Property(x => x.ShutdownDelayAfterLastUsageTime);
            // Cascade.All makes saves and deletes of the configuration carry through to its
            // per-node resource unit.
            ManyToOne(x => x.MaxResourceConsumptionPerNode, map=>map.Cascade(NHibernate.Mapping.ByCode.Cascade.All));
            // Each dictionary goes through the MapDictionary helper under the given name.
            this.MapDictionary(x => x.GlobalServicePreferences, "GlobalServicePreferences");
            this.MapDictionary(x => x.ResourceConsumptionPerActivity, "ResourceConsumptionPerActivity");
        }
    }
    
}
