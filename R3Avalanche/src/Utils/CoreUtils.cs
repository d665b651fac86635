/*
 * Process-wide start-up and shutdown. DoStartUpCheck is run once at launch: it sets up networking,
 * the TLS certificate check, product names, working directory, logging, a per-product temp folder
 * and app-domain pools. DoShutdown tears down the firewall manager, networking, event log and
 * pools.
 */
using System;
using R3.Avalanche.Types;


namespace R3.Avalanche.Utils {
    public static class CoreUtils {

        #region Public Methods

        /// <summary>
        /// This method should be called right when the app loads.
        /// </summary>
        public static bool DoStartUpCheck(string appName) {
            NetworkUtils.Initialise();

            // Turns off the default proxy for WebRequest in this process.
            System.Net.WebRequest.DefaultWebProxy = null;
            // Replaces the process-wide certificate check used by ServicePointManager connections.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = validation_callback;

            RuntimePolicyHelper.ForceLoadRuntime();

            ProductDetails.ApplicationName = appName;
            ProductDetails.ApplicationFriendlyName = AvalancheConstants.GetFriendlyName(appName);
            ProductDetails.ApplicationLauncherName = AvalancheConstants.GetLauncherName(appName);
            ProductDetails.ApplicationLauncherDownloadLink = AvalancheConstants.GetLauncherDownloadLink(appName);

            Utilities.SetCurrentWorkingDirectoryToAssemblyEntryPoint();

            // The log source is named after the app before its writer is handed to DebugSettings.
            MyEventLog.SetLoggingSourceName(appName);
            DebugSettings.LogWriter = MyEventLog.Writer;

            // mp: Setting environment variables for redirecting temp files away from %temp% system folder
            var fixedTempPath = Utilities.GetProductFileStoragePathWithin(System.IO.Path.GetTempPath(), appName);

            // GetTempPath is read before TEMP and TMP are replaced, so the product folder sits
            // inside the original temp folder. Later GetTempPath calls and child processes started
            // afterwards use the new folder.
            Environment.SetEnvironmentVariable("TEMP", fixedTempPath);
            Environment.SetEnvironmentVariable("TMP", fixedTempPath);

            AppDomainPools.Initialise();

            // Every run that completes returns true; failures surface as exceptions from the calls
            // above.
            return true;
        }

        /// <summary>
        /// Accepts a server certificate only when it validated without errors.
        /// </summary>
        static bool validation_callback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                        System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslpolicyerrors) {
            return sslpolicyerrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Each teardown call mirrors a start-up step. FirewallManager.DisposeMainInstance does
        /// nothing when no instance was ever created.
        /// </summary>
        public static void DoShutdown() {
            FirewallManager.DisposeMainInstance();
            NetworkUtils.Shutdown();
            MyEventLog.Shutdown();
            AppDomainPools.Shutdown();
        }

        #endregion // Public Methods
    }

}
