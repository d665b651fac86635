using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Npgsql;
using R3.Avalanche.Cloud;
using R3.Avalanche.Cloud.RelayEngine;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Types;
using Xunit;

namespace R3.Avalanche.Tests.Sync
{
    public class CloudManagementTests
    {
        const string SERVER = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;";

        static NHDBConfiguration freshCloudDatabase(string name)
        {
            using (var connection = new NpgsqlConnection(SERVER + "Database=postgres"))
            {
                connection.Open();
                foreach (var sql in new[] { "DROP DATABASE IF EXISTS " + name, "CREATE DATABASE " + name })
                    using (var command = new NpgsqlCommand(sql, connection))
                        command.ExecuteNonQuery();
            }
            return new NHDBConfiguration(NHDBType.Postgres, SERVER + "Database=" + name);
        }

        // Under Mono 6.8 CloudManagement.Initialise never returns: WCFHoster retries hosting for ever, as
        // NetTcpBinding.ReliableSession is null there (NetworkConstants.getDefaultTcpBinding throws
        // NullReferenceException). Past that, Mono's ServiceHost.Open leaves an active ambient
        // System.Transactions transaction on the hosting thread, so the next NHibernate BeginTransaction
        // there fails (Npgsql enlists), and Mono's duplex client neither takes a reply without the
        // operation's reply action (BinaryMessageFormatter sends none) nor gives callback operations
        // their operation behaviours (so the binary-formatted callbacks fail to read).
        [Fact(Skip = "Mono 6.8 cannot host the TcpBased WCF binding (no reliable sessions) that CloudManagement and ServerAgent publish on")]
        public void AConsumersRelayRequestIsRunByAServerAgentOnThisMachine()
        {
            // CloudLogic.CreateCloudSessionFactory scans the whole assembly's exported types, which
            // under Mono fail to load (no WPF); the cloud's own mappings are handed over instead.
            var cloudMappings = new[] { typeof(CloudCentralDataMap), typeof(CloudNodeProvisionMap), typeof(CloudCapabilityConfigurationMap), typeof(CloudServiceStatusMap),
                typeof(InstanceManagerConfigurationMapping), typeof(CloudEventLogMapping), typeof(CloudNodeInformationMap), typeof(ServerAgentProvisionMap),
                typeof(CloudResourceUnitMap), typeof(AtomicActionLicensorDataMap), typeof(CloudManagementInfoMap), typeof(CloudServiceDataMap),
                typeof(CapabilityResourceReservationMap), typeof(UtilisationLogMapping), typeof(ServerAgentInfoMap) };
            var sessionFactory = NHibernateUtils.CreateSessionFactory(freshCloudDatabase("r3_cloud_tests"), false, false, new System.Reflection.Assembly[0], cloudMappings, "_avcloud_", true);
            var relay = new RelayCustomFactory();
            var cloudManagement = new CloudManagement(false);
            cloudManagement.RegisterPlatformProvider(new BuiltInPlatformProvider(new CloudNodeRuntimeFactory(relay)), new AmazonPlatformProvider());
            cloudManagement.RegisterCustomFactory(relay);
            CloudConsumer consumer = null;
            try
            {
                cloudManagement.Initialise(sessionFactory, 0, CloudConstants.GetCapabilityProviderFromConfigFile(), null);
                var serviceId = cloudManagement.CreateService(RelayCustomFactory.CAPABILITY_ID, "relay for a test", new Dictionary<string, string>(), null);

                consumer = new CloudConsumer(relay, serviceId, new WCFProxyFactory<ICloudManagementConsumerService>(cloudManagement));
                consumer.Start();
                var deadline = DateTime.UtcNow.AddSeconds(90);
                while (DateTime.UtcNow < deadline && (consumer.ServiceStatus == null || consumer.ServiceStatus.State != CloudServiceState.Running))
                    Thread.Sleep(200);
                Assert.Equal(CloudServiceState.Running, consumer.ServiceStatus.State);

                CloudServiceStatus status;
                List<CloudNodeProvision> active, failed;
                TimeSpan nextPoll;
                cloudManagement.GetServiceInformation(RelayCustomFactory.CAPABILITY_ID, serviceId, out status, out active, out failed, out nextPoll);
                var node = active.Single().ExistingNode;
                Assert.Empty(failed);
                Assert.Equal(CloudConstants.MemoryInstanceTypeId, node.InstanceTypeId);
                Assert.True(int.Parse(node.CustomInformation[RelayNodeEngine.RELAY_PORT_KEY]) > 0);
            }
            finally
            {
                if (consumer != null)
                    consumer.Dispose();
                cloudManagement.Dispose();
            }
        }
    }
}
