/*
 * Defines the one-way callback that pushes session news to reconnectible clients.
 */
using System.ServiceModel;

using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
  [ServiceContract]
  public interface ISessionServiceListener : IReconnectibleClient
  {
    [OperationContract(IsOneWay = true)]
    void HandleSessionNewsAlert(SessionNewsArgs obj);
	}
}
