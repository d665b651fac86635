/*
 * Sends raw byte arrays, reports congestion, and can disconnect.
 */
using System.Net.Sockets;

namespace R3.Avalanche.Types
{
    public interface IBinaryTransmissionLine
    {
        bool IsCongested { get; }

        void SendBinaryData(byte[] data);
        void Disconnect();
    }
}
