namespace R3.Avalanche.Types
{
	/// <summary>
	/// A method that returns a result.
	/// </summary>
	public delegate object ActionWithResult();

	/// <summary>
	/// A method that returns a result of type T.
	/// </summary>
	public delegate T ActionWithResult<T>();

	/// <summary>
	/// A method that takes an argument of type TArgument and returns a result of type TResult.
	/// </summary>
	public delegate TResult ActionWithResult<TResult, TArgument>(TArgument argument);
}
