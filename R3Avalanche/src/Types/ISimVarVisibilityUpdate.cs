using System.ServiceModel;
using R3.Avalanche.Client;
using R3.Avalanche.SimVars;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Updates whether or not SimVar display is shown. Useful so that variables can make themselves hidden
	/// only after they have certain values, or before, or after some other trigger.
	/// </summary>
	public interface ISimVarVisibilityUpdate : ISimScriptServerEffect
	{
		/// <summary>
		/// Name of the variable to change.
		/// </summary>
		string VarName { get; set; }

		/// <summary>
		/// To make a SimVar visible or not..?
		/// </summary>
		bool Visible { get; set; }
	}
}
