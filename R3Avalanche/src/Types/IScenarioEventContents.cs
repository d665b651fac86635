/*
 * Declares cloneable inject contents with short and long synopses, equality, the content ids it
 * uses, and substitution of Guids, content ids and region names.
 */
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public interface IScenarioEventContents : System.ICloneable
    {
        string Synopsis { get; }
        string LongSynopsis { get; }
        /// <summary>
        /// Any class already meets this member through object.Equals, so declaring it here does not
        /// force an override.
        /// </summary>
        bool Equals(object obj);
        string[] GetAllUsedContentIds();
        void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor);
        void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor, System.Guid ownerId);
        void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName);
        /// <summary>
        /// Compares these contents with the next state, given the inject type.
        /// </summary>
        bool IsChangeInvisibleToDesignerPreview(IScenarioEventContents nextState, ScenarioEventType injectType);
    }
}
