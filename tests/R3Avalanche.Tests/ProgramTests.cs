using System;
using System.IO;
using R3.Avalanche;
using Xunit;

namespace R3Avalanche.Tests
{
    [Collection("Console")]
    public class ProgramTests
    {
        private static int RunMain(out string output, params string[] args)
        {
            var writer = new StringWriter();
            var original = Console.Out;
            Console.SetOut(writer);
            try { return Program.Main(args); }
            finally { Console.SetOut(original); output = writer.ToString(); }
        }

        [Fact]
        public void LinkFileAndOptionsAreReadAndTheActionIsReported()
        {
            var linkFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avl");
            File.WriteAllText(linkFile,
                "<?xml version=\"1.0\"?><AvalancheStartupOptions xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<Item xsi:type=\"StartScenarioLinkAction\"><ServerId>srv1</ServerId><ScenarioId>scn-42</ScenarioId>" +
                "<VersionId>7</VersionId><SourceUrl>http://localhost/s</SourceUrl></Item></AvalancheStartupOptions>");
            try
            {
                string output;
                var rc = RunMain(out output, linkFile, "--server", "localhost", "-u", "alice", "--startupmode", "server");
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
            var rc = RunMain(out output, "--no-such-option");
            Assert.Equal(1, rc);
            Assert.Contains("--no-such-option", output);
            Assert.Contains("--startupmode", output);
        }

        [Fact]
        public void OptionValuesReachTheOptions()
        {
            var options = new CommandLineOptions();
            Assert.True(CommandLine.Parser.Default.ParseArguments(new[] { "link.avl", "-p", "\"c2VjcmV0\"", "--login=bob" }, options));
            Assert.Equal("link.avl", options.LinkFile);
            Assert.Equal("c2VjcmV0", options.EncryptedPassword);
            Assert.Equal("bob", options.Login);
            Assert.False(CommandLine.Parser.Default.ParseArguments(new[] { "--server" }, options));
            Assert.Single(options.LastParserState.Errors);
        }
    }
}
