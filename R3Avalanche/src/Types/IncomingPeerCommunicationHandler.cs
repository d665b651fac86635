/*
 * Receives a peer message as a sender login, a byte type tag and a raw payload.
 */
namespace R3.Avalanche.Types
{
    public delegate void IncomingPeerCommunicationHandler(string senderLogin, byte dataType, byte[] data);
}
