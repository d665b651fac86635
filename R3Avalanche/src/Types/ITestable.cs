namespace R3.Avalanche.Types
{
	/// <summary>
	/// Represents an object whose test state is indicated to be either interactive exercise mode or not
	/// </summary>
	public interface ITestable
	{
		/// <summary>
		/// Read-only, so callers cannot switch the mode through this interface.
		/// </summary>
		bool Test { get; }
	}
}
