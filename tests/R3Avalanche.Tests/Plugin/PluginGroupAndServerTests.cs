/*
 * Checks how PluginGroup bundles wrapped plugins, how CustomizationHub loads a plugin from a
 * folder, and how AppServerManager routes an app command to a plugin's server. The wrap helper
 * uses reflection to build the program's AvalancheCustomisationWrapper around a plugin, so a test
 * can put a group together without a hub. The server test links a session repository and a server
 * repository to one master and registers the session's plugin storage in the first. It then drives
 * the manager through Initialize, commands and Shutdown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ObjectSynchronization;
using R3.Avalanche.Apps;
using R3.Avalanche.Licensing;
using R3.Avalanche.Plugin;
using R3.Avalanche.SimApps;
using R3.Avalanche.SimVars;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Xunit;

namespace R3Avalanche.Tests.Plugin
{
    public class PluginGroupAndServerTests
    {
        [Fact]
        public void TheNullPluginsGroup_IsBuiltAndStarted_OfferingNothing()
        {
            // The group CustomizationHub falls back to when no plugin loads.
            var group = new PluginGroup(new List<IInternalAvalanchePlugin> { wrap(new NullPlugin()) });
            // The group is started before it is queried and shut down after.
            group.Startup();

            // Assert.Single checks that there is exactly one plugin class and returns it for the
            // ID check.
            Assert.Equal(NullPlugin.PLUGIN_ID, Assert.Single(group.PluginClasses).PluginId);
            Assert.Empty(group.SupportedAppServerIds);
            Assert.Empty(group.SupportedAppClients);
            Assert.Empty(group.SupportedAppCommands);
            // With no server IDs on offer, asking for a server by name gives null rather than an
            // exception.
            Assert.Null(group.CreateAppServer("Noticeboard"));
            group.Shutdown();
        }

        [Fact]
        public void ForTheSTProducts_TheCustomizationHubLoadsThePlugin_FromAFolderThatHoldsOne()
        {
            string folder = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The test assembly, which holds NoticeboardPlugin, is copied under a new name into a
            // fresh folder.
            File.Copy(typeof(NoticeboardPlugin).Assembly.Location, Path.Combine(folder, "Noticeboard.dll"));
            // The hub's machine cache keeps a folder's plugin paths under its files' names and contents.
            File.WriteAllText(Path.Combine(folder, "folder.txt"), folder);
            try
            {
                // The program, AvalancheSTApp.exe, is the product "Avalanche ST App".
                Assert.True(LicenseService.IsSTProduct);
                // The hub that InitCustomizationFromPluginsPath builds, made here apart from the
                // program's own instance.
                var hub = (CustomizationHub)Activator.CreateInstance(typeof(CustomizationHub), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { folder }, null);
                // The cast gives access to PluginGroup's SupportedAppServerIds and
                // CreateAppServer.
                var group = (PluginGroup)hub.PluginGroup;

                Assert.Equal(new[] { "Noticeboard" }, group.SupportedAppServerIds);
                Assert.NotNull(group.CreateAppServer("Noticeboard"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AnAppCommand_RunThroughAppServerManager_ReachesThePluginsServer_AndReturnsItsResult()
        {
            var session = new Session { SessionId = 7 };
            var master = new SharedObjectMasterRepository();
            var sessionRepository = new SharedObjectLocalRepository(master);
            var serverRepository = new SharedObjectLocalRepository(master);
            // The plugin is reached through PluginRuntimeEnvironment from the assembly's path, and
            // the result below reports an AppDomain name that is not this test's.
            var plugin = wrap(new PluginRuntimeEnvironment(typeof(NoticeboardPlugin).Assembly.Location));
            var group = new PluginGroup(new List<IInternalAvalanchePlugin> { plugin });
            var manager = new AppServerManager();
            try
            {
                var sessionStorage = new PluginStorageManager();
                // The session's plugin storage is registered under the key that SessionUtils
                // derives from session 7, before Initialize, in a repository that shares its
                // master with the one the manager receives.
                sessionRepository.RegisterSyncObject(SessionUtils.GetPluginSharedStorage(session.SessionId), sessionStorage, new PluginStorageManager.ConflictResolver());
                manager.SessionStateLookup = session;
                // SessionStateLookup is set first; Initialize then gets the server repository, the
                // group and null.
                manager.Initialize(serverRepository, group, null);

                var command = NoticeboardPlugin.PostCommand.CreateEmptyCommand();
                command.Parameters.SetStringParam("text", "from the trainer");
                // ProcessAppCommand returns the result as bytes, and FromByteArray turns them back
                // into the plugin's NoticesPosted.
                var posted = (NoticesPosted)SerializeUtils.FromByteArray(manager.ProcessAppCommand(command));

                // One post gives a count of 1, the differing domain name shows that the server ran
                // in another AppDomain, and handling the command marks the manager's state as
                // changed.
                Assert.Equal(1, posted.Count);
                Assert.NotEqual(AppDomain.CurrentDomain.FriendlyName, posted.AppDomainName);
                Assert.True(manager.HasStateChangedSinceLastCheck);

                // A scripted plugin command effect runs the same way and reports whether it ran.
                Assert.True(manager.ExecutePluginCommand(new PluginCommandEffect(command)));

                manager.Shutdown();
                // After Shutdown the manager returns null for the same command.
                Assert.Null(manager.ProcessAppCommand(command));
            }
            finally
            {
                // The two repositories are disposed before the master they share.
                serverRepository.Dispose();
                sessionRepository.Dispose();
                master.Dispose();
            }
        }

        /// <summary>
        /// A module as CustomizationHub lists it: the plugin in the program's own wrapper.
        /// </summary>
        private static IInternalAvalanchePlugin wrap(IBuiltinAvalanchePlugin plugin)
        {
            // The wrapper type is found by its full name and built with the plugin and a null
            // second argument.
            var wrapper = typeof(PluginGroup).Assembly.GetType("R3.Avalanche.Plugin.AvalancheCustomisationWrapper");
            return (IInternalAvalanchePlugin)Activator.CreateInstance(wrapper, plugin, null);
        }

        /// <summary>What the session server tells the app server manager of its session.</summary>
        private class Session : MarshalByRefObject, ISessionStateLookup
        {
            public int SessionId { get; set; }
            public SessionState SessionState { get { return SessionState.Playing; } }
            public TimeSpan SessionTime { get { return TimeSpan.Zero; } }
            public DateTime ScenarioTime { get { return DateTime.MinValue; } }
            public ParticipantList GetPeopleInvolved() { return new ParticipantList(); }
            public UserInfo GetUserInfo(string login) { return null; }
        }
    }
}
