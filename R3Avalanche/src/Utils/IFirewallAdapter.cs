/*
 * Adds firewall rules for a program or a port, and removes port rules.
 */
namespace R3.Avalanche.Utils
{
    public interface IFirewallAdapter
    {
        void AddProgramRule(string assemblyLocation);

        void AddPortRule(int port);

        void RemovePortRule(int port);
    }
}
