/*
 * Callback invoked with a TransferProgress describing the state of a transfer.
 */
namespace R3.Avalanche.Types
{
    public delegate void TransferProgressHandler(TransferProgress progress);
}
