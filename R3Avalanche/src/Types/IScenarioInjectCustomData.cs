using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;
using Autofac;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Guid substitution here also takes an ILifetimeScope, so implementations can resolve services
    /// while substituting.
    /// </summary>
    public interface IScenarioInjectCustomData
    {
        // Work out which Ids are used
        string[] GetAllUsedContentIds();

        // Update this.  Substitute all Ids.  
        // This means that overlap validation can just happen once - over the whole file - rather than once per scenario element.
        // This moves the overlap validation into the scenario editor.
        // Then, when you Create a sim it is just a case of applying this.
        void ApplyGuidSubstitution(ILifetimeScope lifetimeScope, GuidSubstitutor guidSubstitutor);


        // Apply a ContentId substitution, in case the ownerId doesn't match the existing OwnerId.
        // This allows us to duplicate a scenario element with its ids intact and still be able to edit the result safely.
        void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor, System.Guid ownerId);

        // Apply a RegionName substitution, in case any regions have been renamed.
        void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName);

        /// <summary>
        /// The same check as IScenarioEventContents offers, applied to custom data.
        /// </summary>
        bool IsChangeInvisibleToDesignerPreview(IScenarioInjectCustomData nextState, ScenarioEventType injectType);
    }
}
