/*
 * Lets a screen receive session news arguments pushed to it.
 */
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
  public interface ISessionNewsListenerScreen
  {
    void HandleIncomingSessionNews(SessionNewsArgs args);
  }
}
