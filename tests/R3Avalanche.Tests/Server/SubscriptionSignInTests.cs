/*
 * Assembles a SubscriptionManager from an authentication manager, an account client, a local cache
 * and grace-period rules, all aimed at a locally started SubscriptionServiceStandIn. The tests
 * check three things. An account with no account answer set signs in without features or offline
 * access. An account with an answer gets its display name and features. Resetting to first login
 * while the server cannot be reached wipes the cached sign-in, so a fresh start begins at
 * FirstLogin. Each test uses its own cache folder, and sign-in results are polled because they
 * arrive in the background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using Obnotix.Account;
using R3.Avalanche.Account;
using SubscriptionService;
using Xunit;

namespace R3Avalanche.Tests.Server
{
    public class SubscriptionSignInTests
    {
        // WMI (behind MachineIdentityProvider) is not there under Mono: a fixed identity stands in.
        private class ThisMachine : IMachineIdentityProvider
        {
            /// <summary>
            /// VerifyMachineIdentity returns without throwing for any hash.
            /// </summary>
            public string GetMachineName() { return "test-machine"; }
            public string GetMachineIdentity() { return "0123456789ABCDEF"; }
            public void VerifyMachineIdentity(string hashToVerify) { }
        }

        private static SubscriptionManager signIn(SubscriptionServiceStandIn service)
        {
            // A new cache folder, so no earlier sign-in is found.
            var storage = new SubscriptionLocalStorage(Path.Combine(Path.GetTempPath(), "subcache-" + Guid.NewGuid()));
            // Authentication, the account client and the grace rules all work on the same storage
            // and base URL.
            var authentication = new SubscriptionAuthenticationManager(new ThisMachine(),
                new SubscriptionAuthenticationClient(service.BaseUrl, "client-id", "client-secret"), storage);
            var manager = new SubscriptionManager(authentication, new SubscriptionAccountClient(authentication, service.BaseUrl),
                storage, new SubscriptionGracePeriodRules(storage));
            // Start comes before Login.
            manager.Start();
            var password = new SecureString();
            foreach (var c in "secret") password.AppendChar(c);
            manager.Login("alice", password);
            // Waits up to 100 times 100 ms, about 10 seconds, until features arrive or a failure
            // reason is set. It returns either way, so the asserts see whatever state was reached.
            for (int i = 0; i < 100 && manager.AccountFeatures == null && manager.OfflineAccessFailureReason == null; i++)
            {
                Thread.Sleep(100);
            }
            return manager;
        }

        [Fact]
        public void AnUnpaidAccountSignsInButGetsNoAccess()
        {
            using (var service = new SubscriptionServiceStandIn())
            {
                service.Start();
                var manager = signIn(service);

                // No account answer was set on the service, so sign-in brings no features and a
                // refusal reason is set.
                Assert.Null(manager.AccountFeatures);
                Assert.False(manager.IsOfflineAccessGranted);
                Assert.Equal("To access the software, please sign in with a valid subscription", manager.OfflineAccessFailureReason);
            }
        }

        [Fact]
        public void APaidAccountGetsItsFeaturesOnline()
        {
            using (var service = new SubscriptionServiceStandIn())
            {
                service.Start();
                // The expiry is 30 days ahead, with one feature, MaxSessions, set to 5.
                service.SetAccountAnswer("Alice Example", DateTime.UtcNow.AddDays(30), new Dictionary<string, string> { { "MaxSessions", "5" } });
                var manager = signIn(service);

                Assert.Equal(LocalAccountStatus.Authenticated, manager.AuthenticationStatus);
                Assert.Equal("Alice Example", manager.DisplayName);
                Assert.Equal("5", manager.AccountFeatures["MaxSessions"]);
                // Online features do not count as offline access, which stays false.
                Assert.False(manager.IsOfflineAccessGranted);
            }
        }

        [Fact]
        public void ResettingToFirstLogin_WhileTheServerIsUnreachable_ForgetsTheCachedSignIn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "subcache-" + Guid.NewGuid());
            // The cache is seeded with a sign-in before any manager starts, so startup finds a
            // token it will try to refresh.
            new SubscriptionLocalStorage(folder).LastKnownAuthentication = new AuthenticationDetails
            {
                UserLogin = "alice", AuthenticationToken = "token", RefreshToken = "refresh", AuthenticationExpiry = TimeSpan.FromHours(1)
            };
            // A port that nothing listens on: the cached sign-in cannot be refreshed.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Binding to port 0 lets the system pick a free port, and stopping the listener
            // releases it again.
            string unreachable = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();

            var authentication = startOffline(folder, unreachable);
            // There is a cached sign-in, but refreshing it fails, which gives
            // AuthenticationUnavailable rather than FirstLogin.
            Assert.Equal(LocalAccountStatus.AuthenticationUnavailable, authentication.CurrentStatus);
            authentication.ResetToFirstLogin();
            // Stopped before a second manager opens the same folder.
            authentication.Stop();

            // The second manager's FirstLogin shows the reset was written to the shared cache
            // folder.
            Assert.Equal(LocalAccountStatus.FirstLogin, startOffline(folder, unreachable).CurrentStatus);
        }

        private static SubscriptionAuthenticationManager startOffline(string folder, string serverUrl)
        {
            var authentication = new SubscriptionAuthenticationManager(new ThisMachine(),
                new SubscriptionAuthenticationClient(serverUrl, "client-id", "client-secret"), new SubscriptionLocalStorage(folder));
            authentication.Start();
            // Waits while the status is still Initialising, for up to about 10 seconds.
            for (int i = 0; i < 100 && authentication.CurrentStatus == LocalAccountStatus.Initialising; i++)
            {
                Thread.Sleep(100);
            }
            return authentication;
        }
    }
}
