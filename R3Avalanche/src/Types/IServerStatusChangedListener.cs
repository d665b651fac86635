/*
 * Receives server log entries, status changes and the current list of active agents.
 */
using System.Collections.Generic;
using R3.Avalanche.Cloud;

namespace R3.Avalanche.Types
{
  public interface IServerStatusChangedListener
  {
    void HandleLogEntry(LogEntry logEntry);
    void HandleStatusChanged();
    void HandleActiveAgentsChanged(List<ServerAgentInfo> nodes);
  }
}
