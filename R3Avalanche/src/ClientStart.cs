/*
 * Run starts the parts in a fixed order, each step using what the one before set up: the container
 * and GUI invoker, the plugins, the sign-in in a child lifetime scope, the desktop with the app
 * client system, then the update window's message loop. Failures in building the container,
 * signing in and showing the desktop are written to the console, and the next step goes on.
 * Anything else that throws leaves Run only after shutdown has released what was created.
 * Otherwise Run returns 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Autofac;
using Obnotix.Account;
using R3.Avalanche.Account;
using R3.Avalanche.Apps;
using R3.Avalanche.Client;
using R3.Avalanche.Licensing;
using R3.Avalanche.Plugin;
using R3.Avalanche.Types;
using R3.Avalanche.Updates;
using R3.Avalanche.Utils;

namespace R3.Avalanche
{
    /// <summary>
    /// Client mode: the container and the GUI thread's invoker, the plugins, the subscription
    /// sign-in, the simulated desktop and the update window, run on this thread's Windows Forms
    /// message loop until its last form closes; then each is shut down in reverse order.
    /// </summary>
    public class ClientStart
    {
        /// <summary>
        /// These are configuration keys for the subscription server, and startSignIn reads each one
        /// with GetConfig.
        /// </summary>
        public const string SubscriptionServerAddressKey = "SubscriptionServerAddress";
        public const string SubscriptionClientIdKey = "SubscriptionClientId";
        public const string SubscriptionClientSecretKey = "SubscriptionClientSecret";

        /// <summary>
        /// Sign-in is attempted at start only when the login is not empty and the password is not
        /// null.
        /// </summary>
        private readonly string login;
        private readonly string password;

        /// <summary>
        /// Each step sets these fields as it runs. shutdown checks each for null, so it also works
        /// after a step failed partway.
        /// </summary>
        private Control guiInvoker;
        private IContainer container;
        private ILifetimeScope signInScope;
        private SubscriptionAuthenticationManager authenticationManager;
        private AppClientSystem appClientSystem;
        private ISimulatedOS simulatedOS;
        private PackageManager packageManager;

        public ClientStart(string login, string password)
        {
            this.login = login;
            this.password = password;
        }

        public int Run()
        {
            try
            {
                startContainer();
                startPlugins();
                startSignIn();
                startDesktop();
                runUpdateWindow();
            }
            finally
            {
                shutdown();
            }
            return 0;
        }

        /// <summary>
        /// The update window's package manager: packages are kept in downloadFolder, the update
        /// server is asked at updateServerAddress, and a package released after the loaded
        /// licence's maintenance date is refused (with no licence, every package is).
        /// </summary>
        public static PackageManager CreatePackageManager(string downloadFolder, string updateServerAddress)
        {
            // A null value gives DateTime.MinValue. The invariant culture keeps the parse
            // independent of the machine's regional settings.
            string maintenanceUntil = LicenseService.GetLicensedFeatureValue(LicenceKey.MaintenanceUntil);
            var manager = new PackageManager();
            manager.SetRequiredInfo(downloadFolder,
                maintenanceUntil == null ? DateTime.MinValue : DateTime.Parse(maintenanceUntil, CultureInfo.InvariantCulture),
                new Dictionary<string, string>(), updateServerAddress);
            return manager;
        }

        private void startContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Module_Common_CoreFeatures>();
            try
            {
                // If the module's registrations fail to build, an empty container is used instead,
                // so later steps still have a lifetime scope.
                container = builder.Build();
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"Module_Common_CoreFeatures not registered: {0}", describe(ex));
                container = new ContainerBuilder().Build();
            }
            Console.WriteLine(@"Client container: {0} registrations", container.ComponentRegistry.Registrations.Count());
            // This stays the global scope until startSignIn replaces it with a child scope.
            Utilities.LifetimeScope = container;

            // The GUI thread is this one, which runs the message loop below.
            guiInvoker = new Control();
            // Reading Handle creates the control's window on this thread, so invokes through
            // GuiAction.Invoker run on this thread's message loop.
            IntPtr handle = guiInvoker.Handle;
            GuiAction.Invoker = guiInvoker;
        }

        private void startPlugins()
        {
            string pluginsPath = AvalancheConstants.DefaultPluginsPathForClient;
            // Loads the plugins into CustomizationHub.MainInstance, which startDesktop reads
            // later. The lines after only log what was found and any load warnings.
            CustomizationHub.InitCustomizationFromPluginsPath(pluginsPath);
            CustomizationHub hub = CustomizationHub.MainInstance;
            Console.WriteLine(@"Plugins from {0}: {1} found", pluginsPath, hub.PluginGroup.PluginClasses.Count);
            foreach (IInternalAvalanchePlugin plugin in hub.PluginGroup.PluginClasses)
                Console.WriteLine(@"Plugin: {0} {1}", plugin.PluginId, plugin.PluginVersion);
            foreach (string warning in hub.PluginLoadWarnings)
                Console.WriteLine(@"Plugin warning: {0}", warning);
        }

        private void startSignIn()
        {
            string address = ConfigUtils.GetConfig(SubscriptionServerAddressKey, false);
            var storage = new SubscriptionLocalStorage(Utilities.GetLocalUserDataPath());
            authenticationManager = new SubscriptionAuthenticationManager(new MachineIdentityProvider(),
                new SubscriptionAuthenticationClient(address, ConfigUtils.GetConfig(SubscriptionClientIdKey, false), ConfigUtils.GetConfig(SubscriptionClientSecretKey, false)),
                storage);
            var manager = new SubscriptionManager(authenticationManager, new SubscriptionAccountClient(authenticationManager, address),
                storage, new SubscriptionGracePeriodRules(storage));
            // The child scope adds the subscription manager as ISubscriptionManager on top of the
            // container's registrations. It then becomes the scope that Utilities hands out.
            signInScope = container.BeginLifetimeScope(builder => builder.RegisterInstance(manager).As<ISubscriptionManager>());
            Utilities.LifetimeScope = signInScope;

            try
            {
                manager.Start();
                if (!String.IsNullOrEmpty(login) && password != null)
                {
                    // The password is copied character by character into a SecureString, which is
                    // the form Login takes.
                    var securePassword = new SecureString();
                    foreach (char c in password)
                        securePassword.AppendChar(c);
                    manager.Login(login, securePassword);
                    // Waits for the login to settle: up to 100 rounds of 100 ms, about ten
                    // seconds. It stops once account features arrive, offline access is granted or
                    // refused, or authentication fails or expires. A timeout is not an error; the
                    // status is just logged below.
                    for (int i = 0; i < 100 && manager.AccountFeatures == null && manager.OfflineAccessFailureReason == null && !manager.IsOfflineAccessGranted
                        && manager.AuthenticationStatus != LocalAccountStatus.AuthenticationFailed && manager.AuthenticationStatus != LocalAccountStatus.AuthenticationExpired; i++)
                        Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The status line below is written either way.
                Console.WriteLine(@"Sign-in at {0} failed: {1}", address, ex.Message);
            }
            Console.WriteLine(@"Sign-in: account status {0}, offline access granted: {1}, reason: {2}",
                manager.AuthenticationStatus, manager.IsOfflineAccessGranted, manager.OfflineAccessFailureReason ?? "none given");
        }

        private void startDesktop()
        {
            IPluginGroup pluginGroup = CustomizationHub.MainInstance.PluginGroup;
            appClientSystem = new AppClientSystem(guiInvoker);
            appClientSystem.PluginGroup = pluginGroup;
            try
            {
                // If the desktop can't be shown, simulatedOS stays null and the app client system
                // is still started without it.
                simulatedOS = showOperatingSystem(pluginGroup);
                Console.WriteLine(@"Simulated desktop shown with {0} apps", pluginGroup.SupportedAppClients.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"Simulated desktop not shown: {0}", describe(ex));
            }
            appClientSystem.StartSystem();
            Console.WriteLine(@"App client system started");
        }

        /// <summary>
        /// DefaultOperatingSystem holds the WPF start menu: where WPF can't load, this method
        /// can't be compiled, and its caller reports that.
        /// </summary>
        private ISimulatedOS showOperatingSystem(IPluginGroup pluginGroup)
        {
            var operatingSystem = new DefaultOperatingSystem();
            operatingSystem.InitOperatingSystem(appClientSystem.TaskStarter, appClientSystem.TaskManager, appClientSystem.WindowManager, null);
            operatingSystem.RegisterAvailableApps(pluginGroup.SupportedAppClients);
            // This is set before ShowOperatingSystem, so the app client system has its OS when the
            // desktop appears.
            appClientSystem.SimulatedOS = operatingSystem;
            operatingSystem.ShowOperatingSystem();
            return operatingSystem;
        }

        private void runUpdateWindow()
        {
            // Packages are kept in an Updates folder under the local user data path, which is
            // created if it is missing.
            string downloadFolder = Path.Combine(Utilities.GetLocalUserDataPath(), @"Updates");
            FileUtils.EnsureDirectoryExists(downloadFolder);
            packageManager = CreatePackageManager(downloadFolder, ReleaseConstants.UPDATE_SERVER_URI);
            Console.WriteLine(@"Updates from {0}, maintenance until {1}", packageManager.ServerUpdateAddress, packageManager.MaintenanceUntil);

            // What the forms' controls fail at on the GUI thread is reported, and the loop goes on.
            Application.ThreadException += (sender, e) => Console.WriteLine(@"On the GUI thread: {0}", describe(e.Exception));
            var context = new MultiFormApplicationContext();
            context.AddForm(new UpdateForm(packageManager, null));
            // Blocks until the context ends its message loop; every window shown so far runs on
            // this loop.
            Application.Run(context);
            Console.WriteLine(@"Update window closed");
        }

        private static string describe(Exception ex)
        {
            var typeLoad = ex as ReflectionTypeLoadException;
            // For a ReflectionTypeLoadException, the first loader exception's message is used,
            // since it gives the cause.
            return typeLoad != null && typeLoad.LoaderExceptions.Length > 0 ? typeLoad.LoaderExceptions[0].Message : ex.Message;
        }

        private void shutdown()
        {
            // Shutdown runs in the reverse of start order: updates, the desktop, the app client
            // system, sign-in, the plugins, then the scopes and the invoker.
            if (packageManager != null)
                packageManager.Dispose();
            if (simulatedOS != null)
            {
                simulatedOS.ShutdownOperatingSystem();
                simulatedOS.Dispose();
            }
            if (appClientSystem != null)
                appClientSystem.StopSystem();
            if (authenticationManager != null)
                authenticationManager.Stop();
            CustomizationHub.ShutdownCustomization();
            // The global scope is cleared before any scope is disposed. The sign-in scope is
            // disposed before its parent container.
            Utilities.LifetimeScope = null;
            if (signInScope != null)
                signInScope.Dispose();
            if (container != null)
                container.Dispose();
            // The invoker is unset before its control is disposed.
            GuiAction.Invoker = null;
            if (guiInvoker != null)
                guiInvoker.Dispose();
        }
    }
}
