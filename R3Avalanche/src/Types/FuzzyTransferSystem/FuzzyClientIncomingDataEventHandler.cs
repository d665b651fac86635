/*
 * Callback a fuzzy transfer client raises with each block of received bytes.
 */
namespace R3.Avalanche.Types.FuzzyTransferSystem
{
    public delegate void FuzzyClientIncomingDataEventHandler(byte[] data);
}
