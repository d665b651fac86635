/*
 * Tells whether a robot was added, changed or removed.
 */
namespace R3.Avalanche.Types
{
	public enum RobotManagerEventType
	{
		RobotAdded,
		RobotChanged,
		RobotRemoved
	}
}
