/*
 * Server that raises OnIncomingData per sender login, broadcasts bytes to the listed receiver
 * logins, and ties logins to connection ids, which can be unregistered by id or by login.
 */
namespace R3.Avalanche.Types.FuzzyTransferSystem
{
	public interface IFuzzyTransferServer
	{
		event FuzzyServerIncomingDataEventHandler OnIncomingData;

		void Start();

		void Stop();

        void Broadcast(string senderLogin, string[] receiverLogins, byte[] data);

        void RegisterConnectionSession(string connectionId, string login);

        void UnregisterConnectionSession(string connectionId);

        void UnregisterConnectionSessionByLogin(string login);
    }
}
