/*
 * Supplies the current session time as a TimeSpan.
 */
namespace R3.Avalanche.Types
{
  public interface ISessionTimeProvider
  {
    System.TimeSpan SessionTime { get; }
	}
}
