/*
 * Declares a cloneable, categorizable scenario feature with a Guid, a string id, a parent feature
 * Guid, a description, a feature type and the content ids it uses.
 */
using System;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public interface IScenarioFeature : ICategorizableItem, System.ICloneable
    {
        Guid Guid { get; }
        /// <summary>
        /// Key is the only settable property.
        /// </summary>
        ScenarioElementKey Key { get; set; }
        string Id { get; }
        Guid ParentFeatureId { get; }
        string Description { get; }
        ScenarioFeatureType FeatureType { get;  }
        System.Collections.Generic.IEnumerable<string> UsedContentIds { get; }
        void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor);
        /// <summary>
        /// Unlike IScenarioEventContents, content id substitution here takes no owner Guid.
        /// </summary>
        void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor);
    }
}
