namespace R3.Avalanche.Types
{
  /// <summary>
  /// This version of session time is the one that should be updated at a regular interval via the system clock.
  /// </summary>

  public interface ISessionTimeUpdateSystemClient
  {
    System.TimeSpan SessionTimeUpdateInterval { get; }
    /// <summary>
    /// Pairs the interval with the handler to call each time that interval elapses.
    /// </summary>
    SessionTimeUpdateHandler TimeUpdateIntervalElapsedHandler { get; }
  }
}
