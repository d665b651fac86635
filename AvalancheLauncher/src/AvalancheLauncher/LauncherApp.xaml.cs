using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Interop;
using AerodromeXLauncher;
using CommandLine;
using R3.Avalanche;
using R3.Avalanche.Plugin.Utils;
using R3.Avalanche.Types;
using R3.Avalanche.Upgraders;
using R3.Avalanche.Utils;
using Squirrel;

namespace AvalancheLauncher
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class LauncherApp : Application
    {
        private bool exitBeforeStart;

        private bool isFirstRun;

        public LauncherApp()
        {
            // Merged in the constructor so the shared styles exist before Startup creates any
            // window.
            this.Resources.MergedDictionaries.Add(
                new ResourceDictionary()
                {
                    Source = new Uri("pack://application:,,,/AvalancheLauncherDLL;component/Launcher Styles.xaml", UriKind.RelativeOrAbsolute)
                }
            );

            this.Startup += this.Application_Startup;
        }

        public virtual void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                Devel.LogInfo( string.Format("Starting {0} on .NET Framework {1}...", LauncherConstants.LauncherFriendlyName, Environment.Version));

                // should we override the default source for software updates?
                if (ConfigurationManager.AppSettings["SoftwareUpdatesUri"] != null)
                {
                    // Assigned before HandleEvents runs, so the UpdateManager instances created in
                    // the install, update and uninstall handlers use the configured source.
                    LauncherConstants.SoftwareUpdatesUri = ConfigurationManager.AppSettings["SoftwareUpdatesUri"];
                    Devel.LogInfo("Software updates will be sourced from {0}", LauncherConstants.SoftwareUpdatesUri);
                }
                else
                {
                    Devel.LogInfo("Software updates will be sourced from the default location");
                }

                // check if all is well and determine if we just did an install, upgrade or uninstall
                SquirrelAwareApp.HandleEvents(
                      onInitialInstall: v => this.handleInitialInstall()
                    , onAppUpdate: v => this.handleAppUpdate()
                    , onAppUninstall: v => this.handleAppUninstall()
                    , onFirstRun: () => this.handleFirstRun());

                // exiting is required in some cases to let Squirrel finish the setup process
                if (this.exitBeforeStart)
                {
                    Devel.LogInfo(
                        String.Format("{0} will now exit following configuration.", LauncherConstants.LauncherFriendlyName));

                    // prevent launcher from continuing
                    Environment.Exit(0);
                    return;
                }

                // if we are here, confirm we have uninstalled the previous version of the smart viewer
                // as it was click-once and we are assuming this is going to cause some resource conflicts
                if (!this.ConfirmClickOnceLauncherRemoved())
                {
                    Utilities.ShowInfo(string.Format("Please uninstall the old version of {0} before running this version.\r\n\r\nContact your system administrator for details on uninstalling a program.\r\n\r\nIf this is not possible, contact us at support@vendor.example",
                        LauncherConstants.LauncherFriendlyName));
                    Environment.Exit(0);
                    return;
                }

                // make sure we can resolve Avalanche assemblies
                this.subscribeAssemblyResolver();

                // Since app has overriden OnStartup, the default Main method 
                // won't instantiate App.xaml's StartupWindow, so window must be
                // instantiated, assigned to App's MainWindow property, and shown.
                BootstrapperWindow bootstrapper = new BootstrapperWindow();

                bootstrapper.IsFirstRun = this.isFirstRun;

                // let's check if there were command-line options used
                CommandLineOptions options = new CommandLineOptions();

                // extract command-line arguments
                if (Parser.Default.ParseArguments(e.Args, options))
                {
                    // Options are handed over only when a link file was given. Otherwise the
                    // bootstrapper keeps its own defaults.
                    if (options.LinkFile != null)
                    {
                        bootstrapper.CommandLineOptions = options;
                    }
                }
                else
                {
                    foreach (CommandLine.ParsingError error in options.LastParserState.Errors)
                    {
                    }
                }

                this.MainWindow = bootstrapper;
                this.MainWindow.Show();
            }
            catch (Exception exc)
            {
                // Startup errors are only logged. If the failure happens before the window is
                // shown, no window appears.
                Devel.LogError(exc, String.Format("Error starting {0}", LauncherConstants.LauncherFriendlyName));
            }
        }

        private bool ConfirmClickOnceLauncherRemoved()
        {
            try
            {
                // Every path returns true, so a failed lookup or uninstall is only logged or
                // reported and never stops the launcher from starting.
                ClickOnceUninstaller.UninstallInfo uinfo = ClickOnceUninstaller.UninstallInfo.Find(LauncherConstants.LauncherAppName);
                if (uinfo != null)
                {
                    try
                    {
                        // attempt to uninstall click-once version
                        ClickOnceUninstaller.Uninstaller uninstaller = new ClickOnceUninstaller.Uninstaller();

                        // uninstall it
                        uninstaller.Uninstall(uinfo);
                    }
                    catch (Exception exc)
                    {
                        Devel.LogError(exc, String.Format("Could not uninstall old version of {0} with uninstall command: {1}", LauncherConstants.LauncherFriendlyName, uinfo.UninstallString));

                        // The user is told here and startup continues; a failed uninstall is not
                        // retried on this run.
                        Utilities.ShowInfo(string.Format("An early version of {0} has been detected on your system.\r\n\r\nWe have tried to automatically uninstall it however the uninstall failed. Please uninstall it manually to avoid confusion with this new version.",
                            LauncherConstants.LauncherFriendlyName));
                    }
                    return true;
                }
                return true;
            }
            catch (Exception exc)
            {
                Devel.LogError(exc, string.Format("Could not confirm if click-once version of {0} is installed", LauncherConstants.LauncherFriendlyName));
                return true;
            }
        }

        private void handleFirstRun()
        {
            // Unlike the other handlers, this does not set exitBeforeStart, so the launcher
            // continues and passes the flag to the bootstrapper window.
            this.isFirstRun = true;
        }

        private void handleAppUpdate()
        {
            Devel.LogInfo("Handling app update...");

            Devel.LogInfo("Adding app shortcut...");
            using (var mgr = new UpdateManager(LauncherConstants.SoftwareUpdatesUri,
                        LauncherConstants.LauncherAppName))
            {
                mgr.CreateShortcutForThisExe();
            }

            // HandleEvents calls these handlers synchronously, so this flag is already set when
            // Startup checks it. The launcher then exits instead of opening a window while
            // Squirrel is still finishing its step.
            this.exitBeforeStart = true;
        }

        private void handleInitialInstall()
        {
            Devel.LogInfo("Handling initial installation...");

            Devel.LogInfo("Adding app shortcut...");
            using (var mgr = new UpdateManager(LauncherConstants.SoftwareUpdatesUri,
                        LauncherConstants.LauncherAppName))
            {
                Devel.LogInfo(string.Format("Adding shortcut for {0}", Path.GetFileName(Assembly.GetEntryAssembly().Location)));
                try
                {
                    // A shortcut failure on first install is logged and does not stop the install.
                    // exitBeforeStart is still set below.
                    mgr.CreateShortcutForThisExe();
                    Devel.LogInfo(string.Format("Added shortcut for {0}", Path.GetFileName(Assembly.GetEntryAssembly().Location)));
                }
                catch (Exception exc)
                {
                    Devel.LogError(exc, string.Format("Failed to add shortcut for {0}", Path.GetFileName(Assembly.GetEntryAssembly().Location)));
                }
            }
            this.exitBeforeStart = true;
        }

        private void handleAppUninstall()
        {
            Devel.LogInfo("Handling uninstall...");

            Devel.LogInfo("Removing app shortcut...");
            using (var mgr = new UpdateManager(LauncherConstants.SoftwareUpdatesUri, LauncherConstants.LauncherAppName))
            {
                mgr.RemoveShortcutForThisExe();
            }
            this.exitBeforeStart = true;
        }

        private void subscribeAssemblyResolver()
        {
            // Must be subscribed before the bootstrapper window is created, since that window may
            // load Avalanche assemblies that need these resolvers.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
            
            TypeResolutionCache.RegisterResolver(UpgradeTypeResolver.DefaultTypeResolver_Avalanche_4_0);

        }

        private Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
           Assembly ret = UpgradeTypeResolver.MapAssembly(args.Name);

           // The upgrade mapping is tried first. The Squirrel resolver is asked only when that
           // finds nothing and a name was given. A null result leaves the load failure to the
           // runtime.
           if ((ret == null) && (args.Name != null))
           {
                ret = SquirrelAssemblyResolver.MapAssembly(args.Name);
           }

           return ret;
        }


        /*
         * Static utility method, used by all products. Avoids having to 
         * duplicate common code.
         */
        public static bool DoStartUpCheck(String appName)
        {
            // disable Fiddler web proxy
            WebRequest.DefaultWebProxy = null;

            // accept only certificates that pass validation
            ServicePointManager.ServerCertificateValidationCallback 
                = delegate(Object o, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
                {
                    // Any policy error, such as a name mismatch or a broken chain, rejects the
                    // connection. This callback is process-wide and replaces any earlier one.
                    return errors == SslPolicyErrors.None;
                };


            /*
             * This method forces the .NET 4 CLR to be loaded into the process. The CLR is not loaded by default and
             * is necessary for some APIs.
            */
            RuntimePolicyHelper.ForceLoadRuntime();

            //needs to be called before any Avalanche assemblies are loaded
            ProductDetails.ApplicationName = appName;

            ProductDetails.ApplicationFriendlyName = AvalancheConstants.GetFriendlyName(appName);

            // Set early so later relative paths resolve against the entry assembly's folder, not
            // the folder the process was started from.
            Utilities.SetCurrentWorkingDirectoryToAssemblyEntryPoint();

            MyEventLog.SetLoggingSourceName(appName);

            // create TEMP for this app and reset it
            String tempPath = Utilities.GetProductFileStoragePathWithin(System.IO.Path.GetTempPath(), appName);

            // override .NET %TEMP% with app specific value
            Environment.SetEnvironmentVariable("TEMP", tempPath);
            // Both variables are set because Path.GetTempPath reads TMP before TEMP. The change
            // applies to this process and to any child process it starts.
            Environment.SetEnvironmentVariable("TMP", tempPath);

            return true;
        }
    }
}
