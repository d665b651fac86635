using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A condition that determines whether an effect on the scenario should be run. Conditions
    /// are evaluated dynamically - so (for example) GetCurrentClues() changes between invocations.
    /// </summary>
    public interface ISimCondition : IGuiEditableItem, IGuiViewableItem, IHasGuid
    {
        /// <summary>
        /// The identifier string which will be used to locate this Condition in the ContentProvider registry
        /// at runtime once this specific Condition instance is serialized and revived on the
        /// client-end of the arrangement.
        /// </summary>
        string Provider { get; set; }

        /// <summary>
        /// The key value used to look up this condition in the ContentProvider registry.
        /// </summary>
        ScenarioElementKey Key { get; set; }

        /// <summary>
        /// Human-readable name
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// How this condition should be described in a listing that is seen by the facilitator user,
        /// as a quick-identity synopsis of how variable meet how value, or what criteria are required
        /// or what outcomes are expected.
        /// 
        /// Does NOT include the word "not" in front if the IsNegated flag is true.
        /// </summary>
        string SummaryText { get; }

        /// <summary>
        /// How this effect should be described in a listing that is seen by the facilitator user,
        /// as a summary of how variable meet how value, or what criteria are required
        /// or what outcomes are expected. This string is used when IsNegated is true, e.g., "not done one of the following..."
        /// </summary>
        string SummaryTextWithNegation { get; }

        /// <summary>
        /// If true, the result of this condition is obtained the same way, but the result is logically NOT'd.
        /// </summary>
        bool IsNegated { get; set; }

        /// <summary>
        /// Test whether this condition is currently fulfilled, in a particular context.
        /// </summary>
        bool IsConditionMet(string[] all_target_users, string test_user, ISimulationScriptableArena scriptingArena);

        /// <summary>
        /// Create a clone of this condition in all parameters.
        /// </summary>
        ISimCondition Clone();

        /// <summary>
        /// Object.Equals already satisfies this member, so redeclaring it does not force value
        /// equality. An override that compares by parameters needs a matching GetHashCode.
        /// </summary>
        bool Equals(object obj);

        /// <summary>
        /// Remaps GUIDs held by this condition so that a copied condition refers to the copied
        /// elements listed in the substitutor.
        /// </summary>
        void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor);

        /// <summary>
        /// The zone type qualifies the title, so a rename applies to titles of one kind of zone.
        /// </summary>
        void ApplyZoneTitleSubstitution(ScenarioEventZone zoneType, string oldZoneTitle, string newZoneTitle);
    }
}
