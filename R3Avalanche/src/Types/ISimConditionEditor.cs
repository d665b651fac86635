using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Provides the UI for configuring a single SimScript condition in the Editor.
	/// </summary>
	public interface ISimConditionEditor : IScenarioElementGuiEditor
	{
		/// <summary>
		/// The condition this editor works on; the host can read it and replace it.
		/// </summary>
		ISimCondition Item { get; set; }
	}
}
