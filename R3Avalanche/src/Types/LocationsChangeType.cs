/*
 * Tells whether a location was added or deleted.
 */
namespace R3.Avalanche.Types
{
	public enum LocationsChangeType
	{
		LocationAdded,
		LocationDeleted
	}
}
