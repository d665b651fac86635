/*
 * Checks plugins that are hosted in their own AppDomains. Objects made through
 * AppDomainPools.GetNewAppDomain().CreateObject run in a new domain. PluginDllChecker filters
 * candidate DLLs there, and HostedAvalanchePluginInAppDomain loads NoticeboardPlugin from the test
 * assembly. The hosted plugin creates app servers and web app clients, records their errors and
 * fills page templates. HostServerCapabilities passes the test's PluginStorageManager into the
 * plugin, so the plugin's writes show up in the test and the test's writes reach the plugin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using R3.Avalanche.Apps;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Xunit;

namespace R3Avalanche.Tests.Plugin
{
    public class PluginHostingTests
    {
        /// <summary>
        /// The test assembly is the plugin DLL, since it contains NoticeboardPlugin.
        /// </summary>
        private static readonly string pluginDll = typeof(NoticeboardPlugin).Assembly.Location;

        [Fact]
        public void PluginDllChecker_InItsOwnAppDomain_KeepsOnlyTheDllsThatHoldAPlugin()
        {
            string folder = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Three candidates go in: a text file named .dll here, then xUnit's real assembly that
            // holds no plugin, and then the plugin DLL.
            string broken = Path.Combine(folder, "Broken.dll");
            File.WriteAllText(broken, "not an assembly");
            string noPlugin = typeof(Xunit.FactAttribute).Assembly.Location;
            try
            {
                // The checker is made in a fresh AppDomain, so the candidates are loaded in that
                // domain.
                var checker = AppDomainPools.GetNewAppDomain().CreateObject<PluginDllChecker>();
                List<string> warnings;
                var plugins = checker.FilterPluginDlls(new List<string> { broken, noPlugin, pluginDll }, out warnings);

                // The checker is a transparent proxy, only the plugin DLL passes, and the broken
                // file shows up as a warning that mentions BadImageFormat instead of an exception.
                Assert.True(RemotingServices.IsTransparentProxy(checker));
                Assert.Equal(new[] { pluginDll }, plugins);
                Assert.Contains(warnings, w => w.Contains("BadImageFormat"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void HostedPlugin_RunsAnAppCommand_AndItsStorageValuesCrossTheAppDomainBoundary()
        {
            var plugin = loadNoticeboardPlugin();
            // The ID and the app server IDs are read through the proxy from the plugin in the
            // other domain.
            Assert.Equal("Noticeboard Plugin", plugin.PluginId);
            Assert.Equal(new[] { "Noticeboard" }, plugin.SupportedAppServerIds);

            var sharedStorage = new PluginStorageManager();
            var server = plugin.CreateAppServer("Noticeboard");
            // Startup gives the server the host capabilities, whose SharedStorage is the manager
            // created just above; the later asserts read that manager from this domain.
            server.Startup(new HostServerCapabilities(sharedStorage));

            // Result holds the command's returned NoticesPosted, with the notice count and the
            // name of the AppDomain the command ran in.
            var posted = (NoticesPosted)post(server, "first").Result;
            Assert.Equal(1, posted.Count);
            Assert.NotEqual(AppDomain.CurrentDomain.FriendlyName, posted.AppDomainName);
            // The plugin has stored its notices under the key "notices" as bytes.
            Assert.NotNull(sharedStorage.GetStoredBytes("notices"));

            // The list the plugin made in its domain, read and changed from this one.
            var notices = sharedStorage.GetStorageList<string>("notices");
            Assert.Equal(new[] { "first" }, itemsOf(notices));
            // Adding an item here changes the list the plugin reads next, so the second post
            // counts 3: first, the host's item, second.
            notices.Add("from the host");

            posted = (NoticesPosted)post(server, "second").Result;
            Assert.Equal(3, posted.Count);
            Assert.Equal(new[] { "first", "from the host", "second" }, itemsOf(sharedStorage.GetStorageList<string>("notices")));
            // The stored bytes deserialize to a List<string> with the same three items, so the
            // list and its serialized form agree.
            Assert.Equal(new[] { "first", "from the host", "second" }, (List<string>)SerializeUtils.FromByteArray(sharedStorage.GetStoredBytes("notices")));
        }

        [Fact]
        public void HostedPlugin_AFailingCommand_IsRecordedInErrorsAndLeavesNoResult()
        {
            var plugin = loadNoticeboardPlugin();
            var server = plugin.CreateAppServer("Noticeboard");
            server.Startup(new HostServerCapabilities(new PluginStorageManager()));

            var results = new AppCommandResultsHolder();
            // Sends a command name the Noticeboard server does not handle.
            server.ProcessAppCommand(AppCommand.CreateSimpleCommandNoParam("Unknown"), results);

            // The failure leaves RawResult null and adds an error naming the command to the
            // plugin's Errors.
            Assert.Null(results.RawResult);
            Assert.Contains(plugin.Errors, error => error.Contains("Unknown command Unknown"));
            // An unknown server ID yields null rather than an exception.
            Assert.Null(plugin.CreateAppServer("NoSuchServer"));
        }

        [Fact]
        public void WebAppPageTemplate_IsFilledInThePluginsDomain_FromItsVariablesAndFunctions()
        {
            var plugin = loadNoticeboardPlugin();
            var webApp = plugin.CreateWebAppClient("Noticeboard Web");
            // GetTempFileName creates an empty file, and the next line overwrites it with the
            // template.
            string template = Path.GetTempFileName();
            // The template mixes a plain variable, a function call with a quoted argument, and a
            // name that matches neither.
            File.WriteAllText(template, "<h1>{{title}}</h1><p>{{ greet('Hello') }}</p><p>{{unknown}}</p>");
            try
            {
                // The first dictionary is empty and the second maps user to ann; the web app
                // client is cast to ITemplateInfoSource and passed as the last argument.
                var page = plugin.WebAppTemplateSubstitutor.Parse(template, new Dictionary<string, string>(),
                    new Dictionary<string, string> { { "user", "ann" } }, (ITemplateInfoSource)webApp);

                // The title fills the heading, and greet combines its argument with the user and a
                // domain name in parentheses that is not this test's.
                Assert.StartsWith("<h1>Notices & News</h1><p>Hello, ann (", page);
                Assert.DoesNotContain(AppDomain.CurrentDomain.FriendlyName + ")", page);
                // The unknown placeholder stays exactly as written.
                Assert.EndsWith(")</p><p>{{unknown}}</p>", page);
            }
            finally
            {
                File.Delete(template);
            }
        }

        private static HostedAvalanchePluginInAppDomain loadNoticeboardPlugin()
        {
            // Each call makes a new AppDomain, so every test loads its own plugin instance.
            var plugin = AppDomainPools.GetNewAppDomain().CreateObject<HostedAvalanchePluginInAppDomain>();
            plugin.Initialize("Tests", pluginDll, new List<string>(), MyEventLog.Writer, new ScreenBoundProvider());
            return plugin;
        }

        /// <summary>
        /// Read by index: CopyTo, which ToArray uses, fills a copy of the array in the list's own
        /// AppDomain.
        /// </summary>
        private static string[] itemsOf(IStorageList<string> list)
        {
            // Makes one indexer call per index from 0 to Count - 1 and builds the array in this
            // domain; an empty list gives an empty array.
            return Enumerable.Range(0, list.Count).Select(index => list[index]).ToArray();
        }

        private static AppCommandResultsHolder post(IAppServerBehaviour server, string text)
        {
            // Each post uses a fresh command and results holder, so no result carries over from an
            // earlier call.
            var command = NoticeboardPlugin.PostCommand.CreateEmptyCommand();
            command.Parameters.SetStringParam("text", text);
            var results = new AppCommandResultsHolder();
            server.ProcessAppCommand(command, results);
            return results;
        }

        /// <summary>What the host gives an app server: here only the shared storage.</summary>
        private class HostServerCapabilities : MarshalByRefObject, IAppServerCapabilities
        {
            private readonly IPluginStorage sharedStorage;

            public HostServerCapabilities(IPluginStorage sharedStorage) { this.sharedStorage = sharedStorage; }

            public IPluginStorage SharedStorage { get { return sharedStorage; } }
            /// <summary>
            /// Everything except SharedStorage is empty: there is no local storage, the scenario
            /// time is the minimum, nobody is involved, there is no user info, and state-change
            /// notices are ignored.
            /// </summary>
            public IPluginStorage LocalStorage { get { return null; } }
            public DateTime ScenarioTime { get { return DateTime.MinValue; } }
            public Set<string> PeopleInvolved { get { return new Set<string>(new string[0]); } }
            public UserInfo GetUserInfo(string login) { return null; }
            public void FireAppStateChanged(AppStateChange change) { }
        }
    }
}
