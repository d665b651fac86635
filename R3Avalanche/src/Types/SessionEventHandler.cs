/*
 * Callback that receives a batch of session events as an array.
 */
namespace R3.Avalanche.Types
{
    public delegate void SessionEventHandler(SessionEventArgs[] args);
}
