/*
 * Receives updated lookahead information when it changes.
 */
namespace R3.Avalanche.Types
{
	public delegate void LookaheadUpdateHandler(LookaheadInfo info);
}
