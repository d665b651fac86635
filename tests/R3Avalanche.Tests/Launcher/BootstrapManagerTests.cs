/*
 * Tests how the launcher's BootstrapManager persists remembered servers, turns a link file named
 * on the command line into startup options, builds the client app's argument string and ends a
 * failed install. The first test writes to the machine-wide "LaunchConfiguration" value and puts
 * the earlier value back in its finally block, so other runs see no change. The last test calls a
 * non-public method through reflection on a worker task so that a hang shows up as a timeout
 * instead of blocking the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using AvalancheLauncher;
using CommandLine;
using R3.Avalanche;
using R3.Avalanche.Utils;
using Xunit;

namespace R3Avalanche.Tests.Launcher
{
    public class BootstrapManagerTests
    {
        [Fact]
        public void RememberedServersAreSavedNewestFirstWithoutRepeatsAndAtMostTwenty()
        {
            // Kept so the finally block can restore the global setting, which
            // saveSuccessfulLoginAndServerName writes to.
            var savedSettings = Utilities.GetGlobalConfigValue("LaunchConfiguration");
            try
            {
                var cloudServer = BootstrapperUtilities.GetServerAddressFromCompanyId("acme");
                var manager = new BootstrapManager { RememberedServers = new List<string>() };
                for (int i = 0; i < 25; i++)
                    manager.saveSuccessfulLoginAndServerName("alice", "server" + i);
                // After the loop the list holds server24 down to server5 (20 names); the cloud
                // address goes in front and pushes server5 out; server20 is then moved to the
                // front instead of appearing twice.
                manager.saveSuccessfulLoginAndServerName("alice", cloudServer);
                manager.saveSuccessfulLoginAndServerName("alice", "server20");

                // A fresh manager loaded from the config proves the list and login were persisted,
                // not only held in memory.
                var reread = new BootstrapManager();
                reread.loadSettingsFromConfigFile();

                var expected = new List<string> { "server20", cloudServer };
                // Range(6, 19) yields 6..24; reversed and without 20 it gives 18 names, so the
                // expected list holds exactly 20 entries.
                expected.AddRange(Enumerable.Range(6, 19).Reverse().Where(i => i != 20).Select(i => "server" + i));
                Assert.Equal(expected, reread.RememberedServers);
                Assert.Equal("alice", reread.RememberedLogin);
            }
            finally { Utilities.SetGlobalConfigValue("LaunchConfiguration", savedSettings); }
        }

        [Fact]
        public void LinkFileOnTheCommandLineBecomesTheStartupOptions()
        {
            var linkFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avl");
            // The xsi:type attribute selects StartScenarioLinkAction as the concrete type of Item.
            File.WriteAllText(linkFile,
                "<?xml version=\"1.0\"?><AvalancheStartupOptions xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<Item xsi:type=\"StartScenarioLinkAction\"><ServerId>srv1</ServerId><ScenarioId>scn-42</ScenarioId>" +
                "<VersionId>7</VersionId></Item><AuthenticationToken>token</AuthenticationToken></AvalancheStartupOptions>");
            try
            {
                var options = new CommandLineOptions();
                // The link file is passed as the only positional argument.
                Assert.True(Parser.Default.ParseArguments(new[] { linkFile }, options));
                var manager = new BootstrapManager { CommandLineOptions = options };

                manager.processStartupOptions();

                var action = Assert.IsType<StartScenarioLinkAction>(manager.StartupOptions.Item);
                Assert.Equal("scn-42", action.ScenarioId);
                Assert.Equal("srv1", action.ServerId);
                Assert.Equal("token", manager.StartupOptions.AuthenticationToken);
            }
            finally { File.Delete(linkFile); }
        }

        [Fact]
        public void ClientCommandLineHasEscapedValuesAndAnEncryptedPassword()
        {
            var manager = new BootstrapManager { CommandLineOptions = new CommandLineOptions { LinkFile = @"C:\Users\Jo Smith\a.avl" } };

            // The server ends in a backslash and holds quotes, the login holds a backslash before
            // a quote, and the password holds a space, a quote and a non-ASCII letter.
            var args = manager.getAvalancheAppArguments(@"my ""server""\", @"jo\""hn", "pa ss\"wörd");

            // Quotes become \" and backslashes that come before a quote or the closing quote are
            // doubled: my "server"\ turns into "my \"server\"\\" and jo\"hn into "jo\\\"hn"; the
            // path with a space is only wrapped in quotes.
            const string expectedStart = @"""C:\Users\Jo Smith\a.avl"" --server ""my \""server\""\\"" --login ""jo\\\""hn"" --encpassword """;
            Assert.StartsWith(expectedStart, args);
            // Removes the closing quote, leaving the base64 text of the ciphertext.
            var encryptedPassword = args.Substring(expectedStart.Length).TrimEnd('"');
            // Decrypting the decoded bytes must give back the UTF-8 password unchanged.
            var decrypted = AesUtils.DecryptCipheredBytes(new byte[16], Convert.FromBase64String(encryptedPassword));
            Assert.Equal("pa ss\"wörd", Encoding.UTF8.GetString(decrypted));
        }

        [Fact]
        public void AnInstallerThatCannotBeStartedFailsTheInstallInsteadOfHanging()
        {
            var manager = new BootstrapManager();
            // The method is non-public, so it is reached through reflection.
            var install = typeof(BootstrapManager).GetMethod("handleAvalancheClientDownloadFinished", BindingFlags.Instance | BindingFlags.NonPublic);
            // A random file name that does not exist, so starting the installer cannot succeed.
            var missingInstaller = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe");

            var installing = Task.Run(() => install.Invoke(manager, new object[] { missingInstaller, "Avalanche ST App", "1.0" }));

            // WhenAny returns whichever task finishes first; the install must end before the
            // 10-second delay.
            Assert.Same(installing, Task.WhenAny(installing, Task.Delay(TimeSpan.FromSeconds(10))).Result);
            // Invoke wraps the thrown exception, which makes the task faulted instead of
            // completed.
            Assert.True(installing.IsFaulted);
        }
    }
}
