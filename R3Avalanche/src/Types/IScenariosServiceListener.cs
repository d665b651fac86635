/*
 * Defines the client callbacks the scenario service can send: scenario changes, duplication
 * results, quota changes and permission changes.
 */
using System;
using System.ServiceModel;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
  [ServiceContract]
  public interface IScenariosServiceListener : IReconnectibleClient
  {
    /// <summary>
    /// Scenarios have changed immediatetly since users exit editing mode
    /// </summary>
    [OperationContract(IsOneWay=true)]
    void HandleScenariosChanged(ScenariosChangedEventArgs args);
    /// <summary>
    /// IsOneWay means the sender does not wait for a reply, and no fault raised on the client
    /// returns to it.
    /// </summary>
    [OperationContract(IsOneWay=true)]
    void HandleScenarioDuplicationFinished(ScenarioDuplicationResult result);
    [OperationContract(IsOneWay = true)]
    void HandleScenarioQuotaChanged(EventArgs scenariosChangedEventArgs);
    [OperationContract(IsOneWay = true)]
    void HandleScenarioPermissionChanged(ScenarioPermissionChangedEventArgs eventArgs);
	}

}
