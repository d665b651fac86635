using System.ServiceModel;
using R3.Avalanche.SimVars;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// A state-machine that handles management of AppVar's and tells people about what is going on for free
	/// </summary>
	public interface ISimVariableManager : ISimVariableManagement
	{
		/// <summary>
		/// When a declaration is created or a variable lookup fails, some MapServer role might be interested in it.
		/// </summary>
		event VariableManagerEventHandler VariableEvents;
	}
}
