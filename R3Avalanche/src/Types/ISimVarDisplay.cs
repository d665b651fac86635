using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Provides regular displays for a SimVar. May create or destroy a control in response to
	/// DisplayCurrentValue().
	/// </summary>
	public interface ISimVarDisplay : IGuiControl
	{
		/// <summary>
		/// Generally constructed with a constructor due to Winform's strange way of dealing with construction.
		/// </summary>
		string VarCaption { get; set; }

		/// <summary>
		/// Display val to the user.
		/// </summary>
		void DisplayCurrentValue(object val);

		/// <summary>
		/// The width that the current Display should probably be, given its current configuration.
		/// </summary>
		int PreferredWidth { get; }
	}
}
