using System;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// An effect that can be placed into a SimScript and run at runtime. Effects that change shared state (AppVars) are
	/// run on the server first, and then pushed out to the client. Otherwise, effects are run directly on the client.
	/// On the server, the SimArena and a timestamp are passed to the effect to execute against.
	/// </summary>
	public interface ISimEffect : IGuiEditableItem, IGuiViewableItem, IHasGuid
	{
		/// <summary>
		/// The identifier string which will be used to locate this Effect's provider in the ContentProvider registry
		/// at runtime once this specific Effect instance is serialized and revived on the 
		/// client-end of the arrangement.
		/// </summary>
		string Provider { get; set; }

		/// <summary>
		/// The key value used to look up this effect in the ContentProvider registry.
		/// 
		/// Conventionally, the Key would be the unqualified class name "DoWhatever".
		/// </summary>
		ScenarioElementKey Key { get; set; }

		/// <summary>
		/// Get a list of all the named parameters'
		/// that need to be set.
		/// </summary>
		string[] RequiredParameters { get; }

		/// <summary>
		/// Unique identifier of this effect.
		/// </summary>
		Guid Guid { get; }

		/// <summary>
		/// SimNode/SimBehavior uses these parameters to configure instances
		/// of SimVarChanges and Guids for serialization:
		/// 
		/// string "Var"
		/// string "Value"
		/// 
		/// Implementors: use this function to configure runtime work instances.
		/// </summary>
		void SetParameters(System.Collections.Generic.Dictionary<string, object> parameters);

        /// <summary>
        /// As above, but allow the effect authoring component to store error messages in the given accumulative 'errors'
        /// list.
        /// </summary>
	    void SetParameters(System.Collections.Generic.Dictionary<string, object> parameters, System.Collections.Generic.List<string> errors);

		/// <summary>
		/// To dupe an effect, make a clone of it with all parameters.
		/// </summary>
		ISimEffect Clone();

        /// <summary>
        /// Displays the SimVarChange in "Set var to value" form
        /// for displays in SimBehaviorDisplay in the GUI.
        /// </summary>
        string ToStringForDisplay(IScenarioContext scenarioContext);

        /// <summary>
        /// Object.Equals already satisfies this member, so redeclaring it does not force value
        /// equality. Effects that compare by their parameters should override GetHashCode to match,
        /// or they will behave wrongly as dictionary keys or set members.
        /// </summary>
        bool Equals(object obj);

        /// <summary>
        /// List of all content IDs (images, storyflows, TWPs, etc) touched by this effect.
        /// May return null if the effect doesn't touch any content IDs, or an empty array.
        /// </summary>
        string[] GetAllUsedContentIds();

        /// <summary>
        /// The GUID substitution protocol is implemented here so that nested sub-elements
        /// of various sorts of SimScripts are able to receive and process GUID substitutions,
        /// in case they are child objects that were also part of that copy operation.
        /// </summary>
        void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor);

        /// <summary>
        /// Change all references to a Content ID "image3.jpg" to "image45.jpg" in nested sub-elements, if they
        /// carry references to content
        /// </summary>
        void ApplyContentIdSubstitution(ContentIdSubstitutor substitutor);

        /// <summary>
        /// Change region name in effect from old name to desired one
        /// </summary>
        void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName);
	}
}
