using System.ServiceModel;
using R3.Avalanche.Client;
using R3.Avalanche.SimVars;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A change to a SimVar - provides the descriptive information and data needed to change a SimVar in a running system.
    /// </summary>
    public interface ISimVarChange : ISimScriptServerEffect
    {
        /// <summary>
        /// Name of the variable to change.
        /// </summary>
        string VarName { get; set; }
    }
}
