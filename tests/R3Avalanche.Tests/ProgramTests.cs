/*
 * Exercises the command-line entry point by calling Program.Main in-process, with Console.Out
 * captured and Console.In replaced, then checks the exit code and the printed text. The cases are
 * a link file holding a start-scenario action, an unknown option, and server mode listening on the
 * transfer port until its input ends. Option binding is also checked directly through
 * CommandLine.Parser.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using R3.Avalanche;
using R3.Avalanche.Types;
using R3.Avalanche.Upgrade;
using Xunit;

namespace R3Avalanche.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time. Console redirection affects the whole
    /// process, so every test that swaps the console streams has to share this collection.
    /// </summary>
    [Collection("Console")]
    public class ProgramTests
    {
        /// <summary>
        /// Both streams are restored and the output is captured in finally, even if Main throws.
        /// </summary>
        private static int RunMain(out string output, TextReader input, params string[] args)
        {
            var writer = new StringWriter();
            var original = Console.Out;
            var originalInput = Console.In;
            Console.SetOut(writer);
            Console.SetIn(input);
            try { return Program.Main(args); }
            finally { Console.SetOut(original); Console.SetIn(originalInput); output = writer.ToString(); }
        }

        /// <summary>
        /// Standard input that ends when the test ends it.
        /// </summary>
        private class HeldInput : TextReader
        {
            /// <summary>
            /// ReadLine blocks until Ended is set and then returns null, which Main reads as end of
            /// input.
            /// </summary>
            public readonly ManualResetEventSlim Ended = new ManualResetEventSlim();

            public override string ReadLine()
            {
                Ended.Wait();
                return null;
            }
        }

        [Fact]
        public void LinkFileAndOptionsAreReadAndTheActionIsReported()
        {
            var linkFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avl");
            // xsi:type names the action's type, and the file carries server, scenario, version and
            // source URL values.
            File.WriteAllText(linkFile,
                "<?xml version=\"1.0\"?><AvalancheStartupOptions xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<Item xsi:type=\"StartScenarioLinkAction\"><ServerId>srv1</ServerId><ScenarioId>scn-42</ScenarioId>" +
                "<VersionId>7</VersionId><SourceUrl>http://localhost/s</SourceUrl></Item></AvalancheStartupOptions>");
            try
            {
                string output;
                // The server serves until its input ends: here at once. Its profile is the in-memory one, apart
                // from the machine's Profiles.db.
                var rc = RunMain(out output, new StringReader(""), linkFile, "--server", "localhost", "-u", "alice", "--startupmode", "server", "-d", "none.zip");
                // The reported action is built from ScenarioId scn-42 and VersionId 7 in the file.
                Assert.Equal(0, rc);
                Assert.Contains("start scenario scn-42 version 7", output);
                Assert.Contains("server mode", output);
            }
            finally { File.Delete(linkFile); }
        }

        [Fact]
        public void BadOptionPrintsTheUsage()
        {
            string output;
            // An unknown option gives exit code 1 and a usage text that names the bad option and
            // lists --startupmode.
            var rc = RunMain(out output, new StringReader(""), "--no-such-option");
            Assert.Equal(1, rc);
            Assert.Contains("--no-such-option", output);
            Assert.Contains("--startupmode", output);
        }

        [Fact]
        public void ServerModeMigratesItsProfileAndServesTheTransferPortUntilItsInputEnds()
        {
            // With a data source zip file the profile is the in-memory one (SQLite in the temporary folder).
            var input = new HeldInput();
            string output = null;
            int rc = -1;
            // Main runs on its own thread because in server mode it blocks on HeldInput.ReadLine
            // until Ended is set.
            var server = new Thread(() => rc = RunMain(out output, input, "--startupmode", "server", "--datasourcezipfile", "none.zip"));
            server.Start();
            bool connected = false;
            // Up to 1200 tries, 100 ms apart, about 2 minutes. The loop stops early on a
            // connection or if the server thread has already ended.
            for (int i = 0; i < 1200 && !connected && server.IsAlive; i++)
            {
                try
                {
                    using (var client = new TcpClient())
                        client.Connect(IPAddress.Loopback, NetworkConstants.TRANSFER_SERVICE_PORT);
                    // Reaching this line means Connect succeeded; the client is disposed at once.
                    connected = true;
                }
                catch (SocketException)
                {
                    // A refused connection means the port is not open yet, so the loop waits and
                    // tries again.
                    Thread.Sleep(100);
                }
            }
            // Ending the input is what stops server mode. It is set even without a connection, so
            // the thread can finish and the asserts can report.
            input.Ended.Set();
            // rc and output are read only after Join has returned.
            Assert.True(server.Join(TimeSpan.FromMinutes(2)));

            Assert.True(connected);
            Assert.Equal(0, rc);
            // The profile is expected to be migrated to
            // DatabaseUpgradeManager.LATEST_STORAGE_VERSION.
            Assert.Contains("storage version " + DatabaseUpgradeManager.LATEST_STORAGE_VERSION, output);
            Assert.Contains("User: admin", output);
            Assert.Contains("Server stopped", output);
        }

        [Fact]
        public void OptionValuesReachTheOptions()
        {
            var options = new CommandLineOptions();
            // The quoted -p value comes back without its quotes, and --login=bob binds its value
            // through the = form.
            Assert.True(CommandLine.Parser.Default.ParseArguments(new[] { "link.avl", "-p", "\"c2VjcmV0\"", "--login=bob" }, options));
            Assert.Equal("link.avl", options.LinkFile);
            Assert.Equal("c2VjcmV0", options.EncryptedPassword);
            Assert.Equal("bob", options.Login);
            // The same options object is reused. --server without a value fails and leaves exactly
            // one parser error.
            Assert.False(CommandLine.Parser.Default.ParseArguments(new[] { "--server" }, options));
            Assert.Single(options.LastParserState.Errors);
        }
    }
}
