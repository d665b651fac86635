/*
 * Checks that a connector whose service address cannot be built throws UriFormatException when its
 * proxy is first read, and that Shutdown can still be called afterwards.
 */
using System;
using R3.Avalanche.Server;
using R3.Avalanche.Types;
using Xunit;

namespace R3Avalanche.Tests.Types
{
    public class WcfConnectorTests
    {
        [Fact]
        public void AProxyThatCannotBeMadeReportsWhyAndShutsDown()
        {
            // 70000 is no port, so the service's address can't be made.
            var connector = new WcfConnector<IServerInfoWCF>(new WCFServiceReference(WCFHosterPreset.HttpBased, "127.0.0.1", 70000, "ServerInfo.svc"));

            Assert.Throws<UriFormatException>(() => connector.Proxy);
            connector.Shutdown();
        }
    }
}
