/*
 * A lazily created singleton that turns port and program add/remove calls into FirewallRequest
 * records queued on a QueueBroadcaster. The broadcaster hands the queued requests to
 * handleFirewallRequest, which passes them to WindowsFirewallRuleAdapter. Disposal, whether
 * explicit or on AppDomain unload, disposes the broadcaster and clears the singleton. The next
 * MainInstance access then creates a fresh instance.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.Utils {

    /// <summary>
    /// Wraps up adding/removing Firewall rules for ports and programs.
    /// 
    /// Requests are queued and handled by a broadcaster so that callers
    /// are not blocked.
    /// </summary>
    public class FirewallManager {
        /// <summary>
        /// Null until the first MainInstance access, and again after DisposeMainInstance.
        /// </summary>
        static FirewallManager _mainInstance;
        QueueBroadcaster<FirewallRequest> firewallBroadcaster;
        WindowsFirewallRuleAdapter firewall_adapter;

        public static FirewallManager MainInstance {
            get {
                if (_mainInstance == null) {
                    _mainInstance = new FirewallManager();
                    // The unload handler is attached once per created instance and detached in
                    // DisposeMainInstance, so it is never attached twice.
                    AppDomain.CurrentDomain.DomainUnload += handleAppDomainUnload;
                }
                return _mainInstance;
            }
        }

        static void handleAppDomainUnload(object sender, EventArgs e) {
            DisposeMainInstance();
        }

        public static void DisposeMainInstance() {
            if (_mainInstance != null) {
                // The handler is detached before disposal so a later unload does not dispose
                // again.
                AppDomain.CurrentDomain.DomainUnload -= handleAppDomainUnload;
                _mainInstance.dispose();
                _mainInstance = null;
            }
        }

        FirewallManager() {
            firewall_adapter = new WindowsFirewallRuleAdapter();

            // The broadcaster calls handleFirewallRequest with a queue of pending requests; the
            // string is the broadcaster's label.
            firewallBroadcaster = new QueueBroadcaster<FirewallRequest>(handleFirewallRequest, "FirewallManager.firewallBroadcaster");
        }

        void dispose() {
            // Nulling the broadcaster turns the public Add/Remove methods into silent no-ops on an
            // instance a caller still holds.
            if (firewallBroadcaster != null) {
                firewallBroadcaster.Dispose();
                firewallBroadcaster = null;
            }
        }

        void handleFirewallRequest(Queue<FirewallRequest> broadcastqueue) {
            if (firewall_adapter == null) {
                return;
            }

            firewall_adapter.HandleFirewallRequest(broadcastqueue);
        }

        /// <summary>
        /// Queues adding a Firewall rule for this port.
        /// </summary>
        /// <param name="port"></param>
        public void AddPortRule(int port) {
            if (firewallBroadcaster == null) {
                return;
            }
            // Port requests carry a null assembly path, and program requests carry port 0.
            firewallBroadcaster.Add(new FirewallRequest(FirewallTargetType.Port, FirewallActionType.AddRule, port, null));
        }

        /// <summary>
        /// Queues removing the Firewall rule for this port.
        /// </summary>
        /// <param name="port"></param>
        public void RemovePortRule(int port) {
            if (firewallBroadcaster == null) {
                return;
            }
            firewallBroadcaster.Add(new FirewallRequest(FirewallTargetType.Port, FirewallActionType.RemoveRule, port, null));
        }

        public void AddProgramRule(string assemblyLocation) {
            if (firewallBroadcaster == null) {
                return;
            }
            // Program rules are identified by the assembly path given.
            firewallBroadcaster.Add(new FirewallRequest(FirewallTargetType.Program, FirewallActionType.AddRule, 0, assemblyLocation));
        }

        public void RemoveProgramRule(string assemblyLocation) {
            if (firewallBroadcaster == null) {
                return;
            }
            firewallBroadcaster.Add(new FirewallRequest(FirewallTargetType.Program, FirewallActionType.RemoveRule, 0, assemblyLocation));
        }
    }

    /// <summary>
    /// The record cannot be changed after construction because its setters are private.
    /// </summary>
    class FirewallRequest {
        public FirewallTargetType Target { get; private set; }
        public FirewallActionType Action { get; private set; }
        public int Port { get; private set; }
        public string AssemblyLocation { get; private set; }

        public FirewallRequest(FirewallTargetType target, FirewallActionType action, int port, string assemblyLocation) {
            this.Target = target;
            this.Action = action;
            this.Port = port;
            this.AssemblyLocation = assemblyLocation;
        }
    }
}
