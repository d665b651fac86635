using R3.Avalanche.Server;

namespace R3.Avalanche.Types
{
  /// <summary>
  /// Implement this to determine how output is displayed while SimCap is running
  /// </summary>
  public interface IServerOutputTarget
  {
    /// <summary>
    /// With params, callers can pass any number of args after text without building an array.
    /// serviceName tells which service is writing.
    /// </summary>
    void ServerWriteLine(
      string serviceName,
      string text,
      params object[] args);

    void HandleServerStarted();
    void HandleServerStartWarning(string serviceName, string warning);
    /// <summary>
    /// Start failure and later fatal failure are separate callbacks, so a target can handle them
    /// differently.
    /// </summary>
    void HandleServerFailedToStart(string message);
    void HandleServerFatalFailure(string message);
    void NotifyServerAgentsChanged();
	}
}
