/*
 * Byte-sized tag that tells group-sent data apart from peer-sent data.
 */
namespace R3.Avalanche.Types
{
    public enum IncomingDataType : byte
    {
        GroupIncomingDataType,
        PeerIncomingDataType
    }
}
