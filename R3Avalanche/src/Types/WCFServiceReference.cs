/*
 * Serializable, protobuf-mapped address of a published service (preset, host name, port and
 * service key), which clients pass to WcfConnector.
 */
using System;
using ProtoBuf;

namespace R3.Avalanche.Types
{
	[Serializable]
	[ProtoContract]
	public class WCFServiceReference
	{
		/// <summary>
		/// Protobuf field numbers 1 to 4 define the wire format.
		/// </summary>
		[ProtoMember(1)]
		public WCFHosterPreset Preset { get; private set; }
		[ProtoMember(2)]
		public string Hostname { get; private set; }
		[ProtoMember(3)]
		public int Port { get; private set; }
		[ProtoMember(4)]
		public string ServiceKey { get; private set; }

		/// <summary>
		/// Needed by the serializers, which then fill the private setters.
		/// </summary>
		protected WCFServiceReference() { } // For deserialization

		public WCFServiceReference(WCFHosterPreset preset, string hostname, int port, string serviceKey)
		{
			Preset = preset;
			Hostname = hostname;
			Port = port;
			ServiceKey = serviceKey;
		}
    }
}
