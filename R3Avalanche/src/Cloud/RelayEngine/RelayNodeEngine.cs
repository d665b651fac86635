/*
 * Node side of the relay capability. Start launches a RelayServer and publishes its port under
 * RELAY_PORT_KEY in CustomInformation, which RelayConsumer combines with the node's AgentIP to
 * reach the server. Stop disposes the server, and GetNodeStatus reports the port and the number of
 * known senders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud.RelayEngine
{
    public class RelayNodeEngine : ICloudNodeEngine
    {
        public const String RELAY_PORT_KEY = "RelayPort";

        private ICloudNode container;
        public RelayServer relayServer;
        private Dictionary<String, String> customInformation = new Dictionary<string, string>();


        public void Initialise(ICloudNode container, Dictionary<String, String> setupParameter, DomainPreinitialiseObject domainInitObject)
        {
            this.container = container;
        }

        public string CapabilityId
        {
            get { return RelayCustomFactory.CAPABILITY_ID; }
        }

        public Dictionary<String, String> CustomInformation
        {
            get { return new Dictionary<string, string>(customInformation); } //return a copy
        }

        /// <summary>
        /// Returns the current time on every read, so the node always appears in use.
        /// </summary>
        public DateTime LastUsageTime
        {
            get { return DateTime.UtcNow; }
        }

        public void Start(Action<String> setInitMessage)
        {
            // The parameterless RelayServer passes port 0 to its binding; the port is then read
            // back from the started binding and published for consumers.
            relayServer = new RelayServer();

            customInformation[RELAY_PORT_KEY] = relayServer.Port.ToString();
        }

        public void Stop()
        {
            if (relayServer != null)
            {
                relayServer.Dispose();
                relayServer = null;
            }
        }

        /// <summary>
        /// Before Start or after Stop this reports "Port: 0 - 0 User(s)".
        /// </summary>
        public string GetNodeStatus()
        {
            int port = 0;
            int entityCount = 0;
            if (relayServer != null)
            {
                port = relayServer.Port;
                entityCount = relayServer.EntityCount;
            }
            return String.Format("Port: {0} - {1} User(s)", port, entityCount);
        }

        public String GetLogRelativePath()
        {
            return null;
        }
    }
}
