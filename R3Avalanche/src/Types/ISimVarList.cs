
namespace R3.Avalanche.Types
{
	/// <summary>
	/// Interface describing a list of SimVars known to the scenario.
	/// </summary>
	public interface ISimVarList : IAwareList<SimVarSummary>
	{
		/// <summary>
		/// Check to see if varName is contained in the list.
		/// </summary>
		bool ContainsSimVar(string varName);

		/// <summary>
		/// Get all de-duped variable names as a list of strings.
		/// </summary>
		/// <returns>an array of all variable names</returns>
		string[] GetSimVarNames();

		/// <summary>
		/// Get all de-duped descriptions for the variables.
		/// </summary>
		/// <returns>an array of all variable descriptions</returns>
		string[] GetSimVarDescriptions();

		/// <summary>
		/// Purely for the benefit of serialization, this is called before anything is serialized.
		/// Be smart and clone the internal list whenever anything needs to be serialized to avoid
		/// infecting another thread with the modified list. Be dumb and just freeze and hold up IWorkspaces all over the place.
		/// </summary>
		SimVarSummary[] ToArray();

		/// <summary>
		/// Looks up one summary by variable name. ContainsSimVar can be used first when the caller
		/// cannot handle a missing name.
		/// </summary>
		SimVarSummary GetSimVarSummary(string varName);
	}
}
