using System;
using System.Collections.Generic;
using System.ServiceModel;
using R3.Avalanche.SimVars;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// An interface used to manage AppVars in SimArena (server, replica).
	/// Provides basic AppVar checking, getting and setting methods.
	/// </summary>
	[ServiceContract]
	public interface ISimVariableManagement
	{
		/// <summary>
		/// Create a new SimVar entry in the Engine.
		/// </summary>
		[OperationContract]
		void DeclareSimVariable(SimVarSummary declaration);

		/// <summary>
		/// Provides a list of the current name literals assigned internally
		/// to the SimVar objects' IDs.
		/// </summary>
		[OperationContract]
		string[] GetVarNames();

		/// <summary>
		/// Get all the SimVar objects known to the system to their current user to maintain
		/// a variable table (for example).
		/// </summary>
		[OperationContract]
		ISimVar[] GetSimVars();

		/// <summary>
		/// Get a SimVar by name if it exists on the server; otherwise throw a SimVarMissingException exception.
		/// </summary>
		[OperationContract]
		ISimVar GetSimVar(string varName);

		/// <summary>
		/// Check whether the named variable both exists and is in a public folder
		/// where you could actually use it at run time.
		/// </summary>
		[OperationContract]
		bool DoesSimVarExist(string varName);

		/// <summary>
		/// Create a batch of all SimVars' current Names and States as key-value pairs.
		/// 
		/// This is used serialization at design time.
		/// </summary>
		[OperationContract]
		Dictionary<string, object> GetSimVarStates();

		/// <summary>
		/// Tell me whether you are willing to accept a value of 'value' for 'varname'.
		/// 
		/// SimArena is supposed to look into the internal table of registered SimVar's to
		/// issue you an answer.
		/// </summary>
		[OperationContract]
		void AssertChangeValid(ISimVarChange change, ref string reason);

		/// <summary>
		/// Multi change that works as Assert Change except it assert changes in the provided list of changes altogether
		/// </summary>
		[OperationContract]
		void AssertChangesValid(IList<ISimVarChange> changes);

		/// <summary>
		/// Send a message to the SimVar class instance asking it to set its value.
		/// 
		/// Implementation detail: If the server doesn't know about the AppVar
		/// specified in 'varname', it throws a SimVarMissingException.
		/// </summary>
		[OperationContract]
		void ApplyChange(ISimVarChange change);

		/// <summary>
		/// Send a message to the SimVar class instance asking it to set its value to multiple SimVar changes.
		/// 
		/// Implementation detail: If the server doesn't know about the AppVar
		/// specified in 'varname', it throws a SimVarMissingException.
		/// </summary>
		[OperationContract]
		void ApplyChanges(IList<ISimVarChange> changes);

	    /// <summary>
        /// If you can't tell whether a variable is visible in a location by just looking at the name,
        /// you can ask about it how it's feeling today.
        /// 
        /// Throws exception if you ask about something that doesn't exist.
	    /// </summary>
	    /// <param name="varName">A non-null variable name</param>
	    /// <param name="locationName">A non-null location name</param>
	    /// <returns>True IFF IsVariableVisibleInLocation throws no exceptions and the variable is visible in locationName.</returns>
	    [OperationContract]
	    bool IsVariableVisibleInLocation(string varName, string locationName);

	    /// <summary>
        /// A cumbersome way to implement caching of the state of visible AppVars in a location. Please
        /// ask every time instead.
	    /// </summary>
	    /// <param name="locationName">A location name</param>
        /// <returns>An array of size zero or more, where each string is thought of as varName, belonging to a variable visible in locationName. The order may be nondeterministic.</returns>
	    [OperationContract]
	    string[] GetVariablesVisibleInLocation(string locationName);

        /// <exception cref="ArgumentNullException">If varName or locationNames is null</exception>
	    [OperationContract]
	    void SetVariableLocationVisibility(string varName, List<string> locationNames);

		/// <summary>
		/// Set the visibility of a SimVar by name, on the server.
		/// </summary>
		/// <param name="varName">The name of the variable whose visibility to change</param>
		/// <param name="visible">True to make it show up everywhere, false to hide all its references</param>
        /// <param name="relatedTrack">The track of the timeline item that contained the effect. Null if this kind of effect doesn't care about the track.</param>
        /// <param name="relatedUsers">A list of the logins of users associated with the effect. Empty or null if this kind of effect doesn't care about the users.</param>
		[OperationContract]
		void UpdateSimVarVisibility(string varName, bool visible, TrackReference relatedTrack, string[] relatedUsers);
	}
}
