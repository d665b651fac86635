// Stand-in for the Windows Firewall rule adapter: the Windows Firewall (a host program) is not
// here, so this adapter only keeps the port and program rules it is given, in memory.
using System.Collections.Generic;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Keeps firewall rules as two in-memory sets, one of ports and one of program locations, and
    /// every change takes rulesLock first. Adding a rule that is already there, or removing one
    /// that isn't, leaves the sets as they were.
    /// </summary>
    internal class WindowsFirewallRuleAdapter : IFirewallAdapter
    {
        private readonly HashSet<int> portRules = new HashSet<int>();
        private readonly HashSet<string> programRules = new HashSet<string>();
        private readonly object rulesLock = new object();

        /// <summary>
        /// Applies the requests in queue order without dequeuing them, so the caller's queue keeps
        /// its items. A Port target uses request.Port, any other target uses AssemblyLocation, and
        /// any action other than AddRule removes the rule.
        /// </summary>
        public void HandleFirewallRequest(Queue<FirewallRequest> requests)
        {
            foreach (var request in requests)
            {
                if (request.Target == FirewallTargetType.Port)
                {
                    if (request.Action == FirewallActionType.AddRule) AddPortRule(request.Port);
                    else RemovePortRule(request.Port);
                }
                else
                {
                    if (request.Action == FirewallActionType.AddRule) AddProgramRule(request.AssemblyLocation);
                    else RemoveProgramRule(request.AssemblyLocation);
                }
            }
        }

        public void AddProgramRule(string assemblyLocation)
        {
            lock (rulesLock) programRules.Add(assemblyLocation);
        }

        public void RemoveProgramRule(string assemblyLocation)
        {
            lock (rulesLock) programRules.Remove(assemblyLocation);
        }

        public void AddPortRule(int port)
        {
            lock (rulesLock) portRules.Add(port);
        }

        public void RemovePortRule(int port)
        {
            lock (rulesLock) portRules.Remove(port);
        }
    }
}
