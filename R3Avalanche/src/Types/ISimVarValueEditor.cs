using System.Drawing;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// This is the editor for the actual new value for a SimVar inside an effect editor.
	/// </summary>
	public interface ISimVarValueEditor : IGuiControl
	{
		/// <summary>
		/// Current value
		/// </summary>
		object CurrentValue { get; set; }

		/// <summary>
		/// Initial / Preferred size
		/// </summary>
		Size SuggestedSize { get; }

        /// <summary>
        /// Event published when the displayed value changes in the editor.
        /// </summary>
        event System.EventHandler VarValueChanged;
	}
}
