/*
 * Sends and receives UdpFragment messages over UDP. Each fragment is serialised with
 * ProtoSerializerUtils and wrapped with Reed-Solomon forward error correction; incoming datagrams
 * are unwrapped in reverse order and raised through OnIncomingData. Start and Stop control the
 * underlying binding.
 */
using System;
using R3.Avalanche.Types;
using System.Net;
using R3.Avalanche.Types.FuzzyTransferSystem;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud.RelayEngine {

    public class RelayClient {
        UdpActiveBinding udpActiveBinding;

        public event Action<UdpFragment> OnIncomingData;

        public RelayClient() {
            udpActiveBinding = new UdpActiveBinding();
            udpActiveBinding.OnIncomingData += udpActiveBinding_OnIncomingData;
        }

        void udpActiveBinding_OnIncomingData(IPEndPoint source, byte[] data) {
            byte[] originalData;
            // A datagram that cannot be decoded is dropped without raising the event or reporting
            // an error.
            if (!FECReedSolomon.Decode(data, out originalData))
                return;
            var fragment = ProtoSerializerUtils.FromByteArray<UdpFragment>(originalData);
            if (null != OnIncomingData) OnIncomingData(fragment); 
        }

        public void Send(IPEndPoint endPoint, UdpFragment fragment) {
            // Serialises first and then encodes, the exact reverse of the receive path, so that
            // both ends agree on the framing.
            var fractureFreeData = FECReedSolomon.Encode(ProtoSerializerUtils.ToByteArray(fragment));
            udpActiveBinding.Send(endPoint, fractureFreeData);
        }

        public void Start() {
            udpActiveBinding.Start();
        }

        public void Stop() {
            udpActiveBinding.Stop();
        }
    }
}
