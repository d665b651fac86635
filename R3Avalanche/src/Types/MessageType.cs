/*
 * Byte-sized tag naming the serializer a message uses: BinaryFormatter or protobuf.
 */
namespace R3.Avalanche.Types
{
    public enum MessageType : byte
    {
        BinaryFormatter,
        ProtoBuf
    }
}
