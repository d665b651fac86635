using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// OBSOLETE: New development is totally dead to usage of ISimEffectEditor, since this is too simplistic of an editing and rescoping environment. Use IItemGuiEditor instead for authoring environments.
	/// Provides an interface for configuring single SimScript action in the Editor, and then running it on some schedule
	/// (now, as in 'make it stop now' or upon exercise timeline item execution in a SimScript).
	/// </summary>
	public interface ISimEffectEditor : IScenarioElementGuiEditor
	{
		/// <summary>
		/// The effect this editor works on; the host can read it and replace it.
		/// </summary>
		ISimEffect Item { get; set; }
	}
}
