/*
 * Internal firewall rule target: a port or a program.
 */
namespace R3.Avalanche.Utils
{
    internal enum FirewallTargetType
    {
        Port,

        Program,
    }
}
