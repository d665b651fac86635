/*
 * Kinds of server connection failure: critical, recoverable, or a failed ping.
 */
namespace R3.Avalanche.Types
{
    public enum ServerConnectionFailureType
    {
        Critical,
        Recoverable,
        PingFailure,
    }
}
