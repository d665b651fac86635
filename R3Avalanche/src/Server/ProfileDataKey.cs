/*
 * Keys for profile data: database host name and port, or Unknown.
 */
namespace R3.Avalanche.Server
{
    public enum ProfileDataKey
    {
        Unknown,
        DatabaseHostname,
        DatabasePort
    }
}
