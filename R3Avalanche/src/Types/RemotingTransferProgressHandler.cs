/*
 * Reports how many bytes of one transferable object have been transferred so far.
 */
namespace R3.Avalanche.Types
{
    public delegate void RemotingTransferProgressHandler(ITransferrableObject transferKey, long transferredBytes);
}
