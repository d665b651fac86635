/*
 * Parses the command line into options, optionally reads a link file and prints the action it asks
 * for, then picks client or server mode and runs it between a start-up check and a shutdown. The
 * return value is the process exit code: 1 for bad arguments or an unknown mode, 2 for an
 * unreadable link file, otherwise whatever the chosen mode returns. Shutdown sits in a finally
 * block, so it runs even when the mode throws. The early returns come before the start-up check,
 * so they skip both the check and the shutdown.
 */
using System;
using System.Text;
using R3.Avalanche.Plugin;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche
{
    /// <summary>
    /// The program's start: reads the command line that the launcher builds
    /// ([link file] --server … --login … --encpassword … --startupmode client|server)
    /// and goes on into the mode asked for.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Both mode names are lower case because the requested mode is lower-cased before it is
        /// compared, so "Server" or "SERVER" also select server mode.
        /// </summary>
        public const string ServerMode = "server";
        public const string ClientMode = "client";

        [STAThread]
        public static int Main(string[] args)
        {
            var options = new CommandLineOptions();
            // When parsing fails the usage text is printed and the program exits with 1 before any
            // start-up work is done.
            if (!CommandLine.Parser.Default.ParseArguments(args, options))
            {
                Console.WriteLine(options.GetUsage());
                return 1;
            }

            AvalancheStartupOptions startupOptions = null;
            if (!String.IsNullOrEmpty(options.LinkFile))
            {
                startupOptions = AvalancheStartupOptions.ParseFileByPath(options.LinkFile);
                // A link file that parses but names no action is treated like one that cannot be
                // read, so DescribeAction below is only reached with a non-null action.
                if (startupOptions == null || startupOptions.RequestedAction == null)
                {
                    Console.WriteLine(@"Cannot read the link file {0}", options.LinkFile);
                    return 2;
                }
                Console.WriteLine(DescribeAction(startupOptions.RequestedAction));
            }

            // A missing or empty mode falls back to client; for example "Server" becomes "server"
            // and leads to runServer.
            var mode = String.IsNullOrEmpty(options.StartupMode) ? ClientMode : options.StartupMode.ToLowerInvariant();
            if (mode != ClientMode && mode != ServerMode)
            {
                Console.WriteLine(@"Unknown startup mode '{0}': use client or server", options.StartupMode);
                Console.WriteLine(options.GetUsage());
                return 1;
            }
            Console.WriteLine(@"Starting in {0} mode", mode);

            // The start-up check is told which application is starting: the server's name in
            // server mode, the app's name in client mode.
            CoreUtils.DoStartUpCheck(mode == ServerMode ? AvalancheConstants.DEFAULT_CLOUD_AVALANCHE_SERVER : AvalancheConstants.DEFAULT_CLOUD_AVALANCHE_APP);
            try
            {
                return mode == ServerMode ? runServer(options) : runClient(options);
            }
            finally
            {
                CoreUtils.DoShutdown();
            }
        }

        /// <summary>
        /// The server loads the plugins it serves (the customization hub's licence gate decides which),
        /// then serves until its input ends (ServerStart).
        /// </summary>
        private static int runServer(CommandLineOptions options)
        {
            string pluginsPath = AvalancheConstants.DefaultPluginsPath;
            // Customization is set up before MainInstance is read, and the finally block shuts it
            // down whether serving returns or throws.
            CustomizationHub.InitCustomizationFromPluginsPath(pluginsPath);
            try
            {
                CustomizationHub hub = CustomizationHub.MainInstance;
                Console.WriteLine(@"Plugins from {0}: {1}", pluginsPath, hub.IsRegistered ? "registered" : "none registered");
                foreach (string warning in hub.PluginLoadWarnings)
                    Console.WriteLine(@"Plugin warning: {0}", warning);
                // Run blocks until the console input ends, so the plugins stay loaded for the
                // whole time the server serves.
                return new Server.ServerStart(options.DataSourceZipFile).Run();
            }
            finally
            {
                CustomizationHub.ShutdownCustomization();
            }
        }

        /// <summary>
        /// The client takes the login that the launcher hands on (the launcher encrypts the
        /// password with AesUtils and an all-zero key) and sets the client going (ClientStart).
        /// </summary>
        private static int runClient(CommandLineOptions options)
        {
            // Without an encrypted password the client gets null; otherwise the base64 text is
            // decoded to bytes, decrypted and read back as UTF-8 text.
            string password = String.IsNullOrEmpty(options.EncryptedPassword) ? null
                : Encoding.UTF8.GetString(AesUtils.DecryptCipheredBytes(new byte[16], Convert.FromBase64String(options.EncryptedPassword)));
            // The login line is printed only when a server is named, and it never shows the
            // password, only a note when none was given.
            if (!String.IsNullOrEmpty(options.Server))
                Console.WriteLine(@"Logging in to {0} as {1}{2}", options.Server, options.Login, password == null ? " (no password given)" : "");
            return new ClientStart(options.Login, password).Run();
        }

        /// <summary>
        /// The two known link actions are described with their identifying fields, and any other
        /// action gets just its class name.
        /// </summary>
        public static string DescribeAction(AvalancheLinkAction action)
        {
            var start = action as StartScenarioLinkAction;
            if (start != null)
                return String.Format(@"Requested action: start scenario {0} version {1} from {2} on server {3}", start.ScenarioId, start.VersionId, start.SourceUrl, start.ServerId);
            var review = action as ReviewSessionLinkAction;
            if (review != null)
                return String.Format(@"Requested action: review session {0} on server {1}", review.SessionId, review.ServerId);
            return @"Requested action: " + action.GetType().Name;
        }
    }
}
