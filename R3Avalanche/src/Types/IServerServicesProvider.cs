/*
 * Hands out access to IServerServices, closes it again, and reports whether the services are
 * local.
 */
namespace R3.Avalanche.Types
{
  public interface IServerServicesProvider
  {
    bool IsLocal { get; }
    IServerServices GetAccessToServices();
    void CloseAccessToServices();
  }
}
