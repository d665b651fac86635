/*
 * State of a radio channel: clear, transmitting or jammed.
 */
namespace R3.Avalanche.Types
{
	public enum RadioTransmitState
	{
		Clear,
		Transmitting,
		Jammed
	}
}
