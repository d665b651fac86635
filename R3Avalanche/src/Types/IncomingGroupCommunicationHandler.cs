/*
 * Receives a group message as a sender login, a byte type tag and a raw payload.
 */
namespace R3.Avalanche.Types
{
    public delegate void IncomingGroupCommunicationHandler(string senderLogin, byte dataType, byte[] data);
}
