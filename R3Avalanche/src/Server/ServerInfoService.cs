using System.ServiceModel;
using R3.Avalanche.Types;

namespace R3.Avalanche.Server
{
    /// <summary>
    /// The server's own IServerInfoWCF, hosted as ServerInfo.svc: a client reads the runtime
    /// configuration's ServerConfiguration from it and pings it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        UseSynchronizationContext = false,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ServerInfoService : IServerInfoWCF
    {
        private readonly RuntimeConfiguration runtimeConfiguration;

        public ServerInfoService(RuntimeConfiguration runtimeConfiguration)
        {
            this.runtimeConfiguration = runtimeConfiguration;
        }

        public ServerConfiguration GetConfiguration()
        {
            return runtimeConfiguration.Configuration;
        }

        public void Ping()
        {
        }
    }
}
