using System.Collections.Generic;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// This is the synchronization and execution of all of the current SimScripts. The data is shared via ShareableObject in a SimNodes collection, which is
	/// seen by calling participants as an implicit serializing interpreter for the exercise itself. SimScripts are related to SimBehaviors, which are
	/// jars with a simpler interface to handle data editing and lifecycle issues around script execution and the other storage issues like multiple
	/// work sessions on the same data-storing machine.
	/// 
	/// SimScript wraps a list of SimConditions that determine if the script should run, and a list of SimEffects that should be run when the
	/// conditions are met.
	/// </summary>
	public interface ISimulationScript : IEnumerable<ISimEffect>
	{
		/// <summary>
		/// Unique ID so that the new location-specific injects can displaced over one another without worry about the substituitons involved.
		/// </summary>
		System.Guid Guid { get; }

		/// <summary>
		/// True if there are any SimEffects in this script.
		/// </summary>
		bool HasEffects { get; }

        /// <summary>
        /// Execute all of the effects right here, right now.
        /// </summary>
        /// <param name="relatedTrack">The track of the timeline item that contained the effect. Null if this kind of effect doesn't care about the track.</param>
        /// <param name="relatedUsers">A list of the logins of users associated with the effect. Empty or null if this kind of effect doesn't care about the users.</param>
        /// <param name="scriptableArena">A script-sandboxed view of the arena. The perfered method of acting on the system during script execution.</param>
	    List<string> ExecuteServerSideEffects(TrackReference relatedTrack, string[] relatedUsers, ISimulationScriptableArena scriptableArena);

		/// <summary>
		/// Execute all of the effects on the client.
		/// </summary>
		void ExecuteClientSideEffects(ISimScriptableClientArena clientArena);

		/// <summary>
		/// Makes a clone of the SimulationScript.
		/// </summary>
		ISimulationScript Clone();

		/// <summary>
		/// Displays conditions and the effects to be run on the timeline.
		/// </summary>
		/// <returns>Returns a synopsis of the simulation script, briefly describing the effects</returns>
		string ToString();

		/// <summary>
		/// Object.Equals already satisfies this member, so redeclaring it does not force value
		/// equality. An override that compares conditions and effects needs a matching GetHashCode.
		/// </summary>
		bool Equals(object obj);

		/// <summary>
		/// List of IDs (name, unique strings, etc) of all content assets (images, storyflows, TWPs, etc) used by the script.
		/// If none are used, returns null or an empty array.
		/// </summary>
		string[] GetAllUsedContentIds();

		/// <summary>
		/// The GUID substitution protocol is implemented here so that nested sub-elements
		/// of various sorts of SimScripts are able to receive and process GUID substitutions,
		/// in case they are SimCondiiton or SimEffect child objects that were also part of that copy operation.
		/// </summary>
		void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor);

		/// <summary>
        /// Update the item by substituting old names for new names. Example: old="rocket1.jpg", new="pix42.jpg"
        /// </summary>
        void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor);

        /// <summary>
        /// Change all references to a region name in effects from old name to the new one, if that is what the effect cares about.
        /// </summary>
        void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName);

	    /// <summary>
	    /// Updates this instance in place from another script, whereas Clone returns a new object.
	    /// Anything holding a reference to this script therefore sees the copied details.
	    /// </summary>
	    void CopyDetailsFrom(ISimulationScript simulationScript);
	    
	    /// <summary>
	    /// Change all references of a zone title in either all conditions in a script or effects, and also
	    /// that of the script itself.
	    /// </summary>
	    void ApplyZoneTitleSubstitution(ScenarioEventZone zoneType, string oldZoneTitle, string newZoneTitle);
	}
}
