/*
 * Callbacks for incoming client network traffic: connection requests answered with a bool,
 * disconnections, queries answered with a response object, and raw data.
 */
using R3.Avalanche.Client;
namespace R3.Avalanche.Types
{
    public interface IClientNetworkEventHandler
    {
        bool HandleConnectionRequest(string senderLogin);
        void HandleDisconnectionRequest(string senderLogin);
        ClientNetworkQueryResponse HandleQueryReceived(ClientNetworkQuery query);
        bool HandleDataReceived(byte[] data);
    }
}
