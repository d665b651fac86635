/*
 * Checks that a PluginStorageManager registered on one local repository and subscribed on a second
 * one, both built on the same master repository, stays in step both ways. A list entry added on
 * the server side appears in the client's list, and an entry the client adds then appears on the
 * server after the first one. Since the test does not expect changes to arrive synchronously, each
 * check polls through waitFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObjectSynchronization;
using R3.Avalanche.Apps;
using Xunit;

namespace R3Avalanche.Tests.Plugin
{
    /// <summary>
    /// A plugin storage registered by the app server's repository and subscribed by a client's,
    /// as AppServerManager and AppClientSystem do.
    /// </summary>
    public class PluginStorageSharingTests
    {
        /// <summary>
        /// Polls up to 250 times with 20 ms sleeps, about 5 seconds in all. It then returns the
        /// condition's final value, so a change that lands during the last sleep still counts.
        /// </summary>
        private static bool waitFor(Func<bool> condition)
        {
            for (int i = 0; i < 250 && !condition(); i++) Thread.Sleep(20);
            return condition();
        }

        [Fact]
        public void AStorageValueSetOnTheServer_ReachesTheClientsStorage_AndBack()
        {
            var master = new SharedObjectMasterRepository();
            var server = new SharedObjectLocalRepository(master);
            var client = new SharedObjectLocalRepository(master);
            try
            {
                var serverStorage = new PluginStorageManager();
                server.RegisterSyncObject("PS", serverStorage, new PluginStorageManager.ConflictResolver());
                List<string> errors;
                // The client gets its copy under "PS", the same key the server registered it
                // under.
                var clientStorage = (PluginStorageManager)client.SubscribeToSyncObject("PS", new PluginStorageManager.ConflictResolver(), SharedAccessProtection.ReadWrite, out errors);
                // This list is fetched before the server adds anything, and the same instance is
                // polled afterwards, so the test expects it to update in place.
                var clientNotices = clientStorage.GetStorageList<string>("notices");

                serverStorage.GetStorageList<string>("notices").Add("from the server");
                Assert.True(waitFor(() => clientNotices.Count == 1));
                Assert.Equal("from the server", clientNotices[0]);

                clientNotices.Add("from the client");
                var serverNotices = serverStorage.GetStorageList<string>("notices");
                Assert.True(waitFor(() => serverNotices.Count == 2));
                // Order matters here: the server's entry comes first and the client's second.
                Assert.Equal(new[] { "from the server", "from the client" }, serverNotices.ToArray());
            }
            finally
            {
                // Both local repositories are disposed before the master they were built on.
                server.Dispose();
                client.Dispose();
                master.Dispose();
            }
        }
    }
}
