/*
 * Sender-plus-arguments handler raised when the locations change.
 */
namespace R3.Avalanche.Types
{
	public delegate void LocationsChangeHandler(object sender, LocationsChangeArgs args);
}
