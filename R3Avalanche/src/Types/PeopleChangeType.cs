/*
 * Tells whether a person was added or deleted.
 */
namespace R3.Avalanche.Types
{
	public enum PeopleChangeType
	{
		PersonAdded,
		PersonDeleted
	}
}
