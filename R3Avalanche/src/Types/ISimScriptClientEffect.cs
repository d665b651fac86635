namespace R3.Avalanche.Types
{
	/// <summary>
	/// A SimEffect that runs on the client.
	/// </summary>
	public interface ISimScriptClientEffect : ISimEffect
	{
		/// <summary>
		/// This is called when the effect is triggered.
		/// </summary>
		void Execute(ISimScriptableClientArena clientArena, ref string failureMessage);
	}
}
