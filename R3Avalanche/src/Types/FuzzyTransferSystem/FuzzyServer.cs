/*
 * Callback a fuzzy transfer server raises with the sender's login and the received bytes.
 */
namespace R3.Avalanche.Types.FuzzyTransferSystem
{
    public delegate void FuzzyServerIncomingDataEventHandler(string login, byte[] data);
}
