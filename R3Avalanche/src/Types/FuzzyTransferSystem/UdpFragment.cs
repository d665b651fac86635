using System;
using System.Collections.Generic;
using ProtoBuf;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types.FuzzyTransferSystem
{
    /// <summary>
    /// ProtoInclude tag 10000 names MultipleUdpFragment in protobuf data and sits clear of the
    /// member tags 1–4.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(10000, typeof(MultipleUdpFragment))]
    public class UdpFragment
    {
        //max value for a ushort is 65535
        const int MAX_SEQUENCE_NUMBER = 65536;
        const int SAFE_THRESHOLD = 5120; //we should stay under these values so the fragment can pass through the internet infrastructure easier

        /// <summary>
        /// In UDP, Max packet size is 65535 bytes in theory and 8192 bytes in practice (mac osX). For example: In IPv4, 8 bytes are used for headers and leaving 65527 bytes of data octets.
        /// </summary>
        public const int MAX_PAYLOAD_SIZE = 60379;

        [ProtoMember(1)] public string SenderId;
        [ProtoMember(2)] public ushort SequenceNumber;
        [ProtoMember(3)] public string[] Receivers; //if specified, we send this fragment via middle man for the specified receivers.
        [ProtoMember(4)] public byte[] Data;

        /// <summary>
        /// This is needed for protobuf serialization.
        /// Don't have any logic here.
        /// </summary>
        protected UdpFragment()
        {
        }

        public UdpFragment(string senderId, ushort sequenceNumber, byte[] data, string[] receivers)
        {
            if (data.Length > MAX_PAYLOAD_SIZE)
            {
                throw new ArgumentException("Can't create Udp fragment for this, because it's too large");
            }
            //make sure the data is less than udp packet designed size.
            SenderId = senderId;
            SequenceNumber = sequenceNumber;
            Receivers = receivers;
            Data = data;
        }
    }

    [ProtoContract]
    public class MultipleUdpFragment : UdpFragment
    {
        [ProtoMember(1)] public ushort PartNumber;
        [ProtoMember(2)] public ushort TotalParts;

        /// <summary>
        /// This is needed for protobuf serialization.
        /// Don't have any logic here.
        /// </summary>
        protected MultipleUdpFragment()
        {
        }

        public MultipleUdpFragment(string senderId, ushort sequenceNumber, ushort partNumber, ushort totalParts,
            byte[] data, string[] receivers) : base(senderId, sequenceNumber, data, receivers)
        {
            PartNumber = partNumber;
            TotalParts = totalParts;
        }

        public ushort PayloadSize
        {
            // The constructor caps Data at 60379 bytes, which fits in a ushort.
            get { return (ushort) (Data == null ? 0 : Data.Length); }
        }

        public static UdpFragment FromBytes(byte[] binary)
        {
            // Reading as the base type lets ProtoInclude tag 10000 hand back a MultipleUdpFragment
            // when the data carries one.
            return ProtoSerializerUtils.FromByteArray<UdpFragment>(binary);
        }

        public byte[] ToBytes()
        {
            return ProtoSerializerUtils.ToByteArray(this);
        }

        //  Break the bytes buffer into the array of fragments.

        public static List<UdpFragment> GenerateUdpFragments(string senderId, ushort sequenceNumber,
            byte[] binary, string[] relayReceiverIds)
        {
            // A null receiver list becomes an empty array, so every fragment carries a non-null
            // Receivers.
            relayReceiverIds = relayReceiverIds ?? new string[0];
            // The float division rounds up, so 120000 bytes gives 120000 / 60379 ≈ 1.99, which
            // becomes 2 parts. An empty buffer gives 0 here.
            var number_of_fragmented_parts = (int) Math.Ceiling((float) binary.Length/MAX_PAYLOAD_SIZE);
            // An empty buffer still yields one fragment, carrying an empty Data array.
            number_of_fragmented_parts = MathUtils.Max(1, number_of_fragmented_parts);

            // PartNumber and TotalParts are ushort, so the part count must fit in 65535.
            if (number_of_fragmented_parts > 65535)
            {
                throw new ArgumentException("File is too large to be splitted into udp fragments.");
            }

            // A buffer that fits in one payload goes out as a plain UdpFragment with no PartNumber
            // or TotalParts.
            if (number_of_fragmented_parts == 1)
            {
                var fragment = new UdpFragment(senderId, sequenceNumber, binary, relayReceiverIds);
                return new List<UdpFragment>
                {
                    fragment
                };
            }

            var fragmentsList = new List<UdpFragment>();
            var lastIndex = number_of_fragmented_parts - 1;
            for (var i = 0; i < number_of_fragmented_parts; i++)
            {
                // Every part but the last is full. The last takes the remainder, so 120000 bytes
                // splits into 60379 and 59621.
                var fragmentSize = i < lastIndex
                    ? MultipleUdpFragment.MAX_PAYLOAD_SIZE
                    : binary.Length - (lastIndex*MultipleUdpFragment.MAX_PAYLOAD_SIZE);
                var fragment = new byte[fragmentSize];
                Array.Copy(binary, i*MultipleUdpFragment.MAX_PAYLOAD_SIZE,
                    fragment, 0, fragmentSize);

                var fragment_data = new MultipleUdpFragment(senderId,
                    sequenceNumber,
                    (ushort) i,
                    (ushort) number_of_fragmented_parts,
                    fragment,
                    relayReceiverIds
                    );
                fragmentsList.Add(fragment_data);
            }

            return fragmentsList;
        }

        public static byte[] TryToMergesFragments(List<MultipleUdpFragment> completed_list)
        {
            var fragments = new UdpFragment[completed_list.Count];
            // Each fragment lands in the slot named by its PartNumber. A repeated PartNumber
            // overwrites the earlier entry and leaves another slot null.
            completed_list.ForEach(fragment => fragments[fragment.PartNumber] = fragment);

            try
            {
                var data = new List<byte>();
                for (var i = 0; i < fragments.Length; i++)
                {
                    // A missing part is caught below, so the caller gets null instead of an
                    // exception.
                    if (fragments[i] == null)
                    {
                        throw new ArgumentException("Can't merge Udp fragments because the list is invalid.");
                    }
                    data.AddRange(fragments[i].Data);
                }

                return data.ToArray();
            }
            catch (Exception e)
            {
                Devel.CriticalWriteException(e);
            }
            return null;
        }
    }
}
