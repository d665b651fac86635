namespace R3.Avalanche.Plugin
{
	/// <summary>
	/// Marks the result of an app command (see AppCommandFailureResult).
	/// </summary>
	public interface IAppCommandResult
	{
	}
}
