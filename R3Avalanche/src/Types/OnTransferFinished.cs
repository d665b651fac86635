/*
 * Reports a finished transfer: its id, its direction and the local file path.
 */
namespace R3.Avalanche.Types
{
    public delegate void OnTransferFinished(
        string transferId, 
        TransferDirectionType transferDirectionType, 
        string localFile);
}
