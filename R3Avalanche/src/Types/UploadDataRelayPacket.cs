using System;
using ProtoBuf;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// The ProtoMember numbers are the protobuf wire tags. Changing or reusing one stops existing
	/// encoded packets from reading back correctly.
	/// </summary>
	[ProtoContract]
	[Serializable]
	public class UploadDataRelayPacket  
	{
		[ProtoMember(1)]
		public string RoomName;
		[ProtoMember(2)]
		public string MatterId;
		[ProtoMember(3)]
		public string SenderLogin;
		[ProtoMember(4)]
		public string[] ReceiverLogins;
		[ProtoMember(5)]
		public byte DataType;
		[ProtoMember(6)]
		public byte[] Data;

		// When the server sends packets over to the client, it needs to tell the client what kind of packet this is, but
		// DataType already means something else so we have this field to help.   Typically, the client side will throw this
		// packet into an UploadDataRelayPacketEventArgs along with the IncomingDataType, and it gets passed down into the
		// relay iself
		[ProtoMember(7)] private byte incomingDataType;

		/// <summary>
		/// Gives protobuf-net a parameterless constructor for creating instances while decoding.
		/// </summary>
		protected UploadDataRelayPacket() { }

		public UploadDataRelayPacket(IncomingDataType incomingDataType, string roomName, string matterId, string senderLogin, string[] receiverLogins, byte dataType, byte[] data)
		{
			RoomName = roomName;
			MatterId = matterId;
			SenderLogin = senderLogin;
			ReceiverLogins = receiverLogins;
			DataType = dataType;
			Data = data;
			// Stored as a byte, so only IncomingDataType values from 0 to 255 survive the round
			// trip.
			this.incomingDataType = (byte) incomingDataType;
		}

		public IncomingDataType IncomingDataType { get { return (IncomingDataType) incomingDataType; } }

		// Serialize using the protobuf-net library
		public byte[] ToBytes()
		{
			return ProtoSerializerUtils.ToByteArray(this);
		}

		// Deserialize using the protobuf-net library
		public static UploadDataRelayPacket FromBytes(byte[] data)
		{
			try
			{
				return ProtoSerializerUtils.FromByteArray<UploadDataRelayPacket>(data);
			}
			catch (Exception ex)
			{
				Devel.CriticalWriteException(ex);
				// The decoding error is logged, and callers only ever see an ArgumentException.
				throw new ArgumentException("Error decoding UploadDataRelayPacket.");
			}
		}
	}
}
