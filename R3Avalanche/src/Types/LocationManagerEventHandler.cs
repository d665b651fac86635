/*
 * Sender-plus-arguments handler for location manager events.
 */
namespace R3.Avalanche.Types
{
	public delegate void LocationManagerEventHandler(object sender, LocationManagerEventArgs args);
}
