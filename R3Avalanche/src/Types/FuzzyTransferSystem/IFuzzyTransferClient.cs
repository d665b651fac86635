/*
 * Client that starts and stops, sends bytes, raises OnIncomingData, and holds a byte-array
 * SecurityKey.
 */
namespace R3.Avalanche.Types.FuzzyTransferSystem
{
	public interface IFuzzyTransferClient
	{
		event FuzzyClientIncomingDataEventHandler OnIncomingData;

        byte[] SecurityKey { get; set; }

		void Start();

		void Stop();

        void Send(byte[] data);

        void UpdateServerName(string serverName);
	}
}
