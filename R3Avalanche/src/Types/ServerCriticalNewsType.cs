/*
 * Critical news a server can report; license expiry is the only kind.
 */
namespace R3.Avalanche.Types
{
    public enum ServerCriticalNewsType
    {
        LicenseExpired,
    }
}
