/*
 * Sender-plus-arguments handler for robot manager events.
 */
namespace R3.Avalanche.Types
{
	public delegate void RobotManagerEventHandler(object sender, RobotManagerEventArgs args);
}
