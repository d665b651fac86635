/*
 * A client-to-client network layer addressed by target login and ClientNetworkDataType. An event
 * handler is set or cleared per data type. Queries, connection and disconnection requests, and raw
 * data go to contacts, and a query returns its response directly.
 */
using R3.Avalanche.Client;
namespace R3.Avalanche.Types
{
    public interface IClientNetworkInterface
    {
        void Dispose();

        void SetEventHandler(ClientNetworkDataType type, IClientNetworkEventHandler handler);
        void ClearEventHandler(ClientNetworkDataType type);

        ClientNetworkQueryResponse SendQueryToContact(string targetLogin, ClientNetworkQuery query);
        bool SendConnectionRequest(string targetLogin, ClientNetworkDataType type);
        void SendDisconnectionRequest(string targetLogin, ClientNetworkDataType type);
        void SendDataToContact(string targetLogin, ClientNetworkDataType type, byte[] data);
    }
}
