/*
 * Whether a session is being created, connected to, or resumed.
 */
namespace R3.Avalanche.Types
{
    public enum SessionConnectMode
    {
        Create,
        Connect,
        Resume,
    }
}
