/*
 * Defines the relay capability id, a relay port key string, and the enums naming relay usages,
 * activities and description keys.
 */
namespace R3.Avalanche.Cloud.RelayEngine
{
	public static class RelayConstants
	{
		public const string CAPABILITY_ID = "Relay";
		public const string CUSTOM_DATA_KEY_RELAY_PORT = "RelayPort";
	}
	internal enum RelayServiceActivity
	{
		RelayUsage_Resource_Audio, RelayUsage_Resource_Camera
	}
	public enum RelayServiceDescriptionKey
	{
		RelayUsage, NumberOfHost, ConnectToEveryone
	}
	public enum RelayServiceUsage
	{
		Audio, Camera, PeerAudio
	}
}
