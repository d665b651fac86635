/*
 * Reports a player state transition, giving both the old and the new state.
 */
namespace R3.Avalanche.Types
{
	public delegate void OnStateChangedEventHandler(object sender, PlayerState oldState, PlayerState newState);
}
