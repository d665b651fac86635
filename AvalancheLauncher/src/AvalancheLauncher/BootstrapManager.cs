/*
 * Takes a login from the user through to launching a client app that is installed separately for
 * each user. It first finds other client processes and loads the remembered login and servers from
 * a global config table. On login it may wake a cloud server, then asks that server's bootstrapper
 * service which app version to use. If that version is missing it downloads and installs it,
 * starts it with the credentials on its command line, and kills its own process. Progress goes out
 * through property setters that raise events only when a value changes, with CurrentActivity as
 * the state the UI follows. Start must run before login, because it loads the server list that the
 * save path copies.
 */
using AvalancheLauncherDLL;
using AvalancheLauncherDLL.Properties;
using CommandLine;
using R3.Avalanche;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using R3.Avalanche.Cloud;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace AvalancheLauncher
{
    public partial class BootstrapManager : IDisposable
    {
        /// <summary>
        /// The state the UI follows. Change it through the CurrentActivity property so that
        /// OnCurrentActivityChanged fires.
        /// </summary>
        BootstrapperActivity currentActivity;
        string failureTitle;
        string failureDetails;
        string connectingMessage;
        long downloadTotalBytes;
        long downloadProgressBytes;
        double installationPercentage;
        /// <summary>
        /// Decides whether a successful login stores the login name or an empty string. It is
        /// loaded as true unless the config holds a parseable false.
        /// </summary>
        bool rememberMeSetting;
        string rememberedLogin;
        /// <summary>
        /// Most-recent-first list of server addresses. It is null until loadSettingsFromConfigFile
        /// runs, and saveSuccessfulLoginAndServerName copies it.
        /// </summary>
        List<string> rememberedServers;

        CommandLineOptions _commandLineOptions;
        AvalancheStartupOptions _startupOptions;

        BootstrapperBrowser accountsWebView;
        UpdateSystem _updateSystem;

        /// <summary>
        /// Name of the global config table that holds the three keys below.
        /// </summary>
        const string LOCAL_GLOBAL_CONFIG = "LaunchConfiguration";
        const string LAST_CONNECT_SERVER = "LAST_CONNECT_SERVER";
        const string LAST_CONNECT_LOGIN = "LAST_CONNECT_LOGIN";
        const string REMEMBER_ME_SETTING = "LAST_CONNECT_REMEMBER_ME_SETTING";

        public event ActivityChangeEventHandler OnCurrentActivityChanged;
        public event EventHandler OnDownloadProgressChanged;
        public event EventHandler OnInstallationPercentageChanged;
        public event EventHandler OnFailureTitleChanged;
        public event EventHandler OnFailureDetailsChanged;
        public event EventHandler OnConnectingMessageChanged;
        public event EventHandler OnServerListChanged;

        public BootstrapManager()
        {
            // Clears the process-wide default proxy, so requests built with WebRequest that don't
            // set their own proxy go direct.
            WebRequest.DefaultWebProxy = null;
            currentActivity = BootstrapperActivity.AwaitingLoginDetails;
        }

        public SoftwareUpdateStatus SoftwareUpdateStatus
        {
            // Reports NotYetChecked before Start has created the update system, instead of
            // dereferencing null.
            get { return _updateSystem != null ? _updateSystem.SoftwareUpdateStatus : SoftwareUpdateStatus.NotYetChecked; }
        }

        public bool CanApplySoftwareUpdate()
        {
            // Unlike the SoftwareUpdateStatus property, this dereferences _updateSystem directly,
            // so Start must have run first.
            return _updateSystem.SoftwareUpdateStatus == SoftwareUpdateStatus.UpdatesAvailable;
        }

        public void ApplySoftwareUpdate()
        {
            // Runs the update on a thread-pool task so the caller is not blocked. Failures are
            // only logged, so any result must come through the update system's status events.
            var task = new Task(() => {
                try
                {
                    _updateSystem.UpdateNow();
                }
                catch (Exception e)
                {
                    Devel.LogError(e, "Error applying software updates");
                }
            });
            task.Start();
        }

        public event Action OnUpdateStatusChanged;

        void updateSystem_OnUpdateStatusChanged()
        {
            fireUpdateStatusChanged();
        }

        void fireUpdateStatusChanged()
        {
            // Copies the delegate to a local first, so a handler removed on another thread between
            // the null check and the call can't leave a null to invoke.
            var target = OnUpdateStatusChanged;
            if (target != null)
                target();
        }

        public void Start()
        {
            // The handler is attached before _updateSystem.Start, so no status change is missed.
            // Settings are loaded before any login can read rememberedServers. The result of the
            // instance check is ignored here; it only sets CurrentActivity when a windowed
            // instance is found.
            _updateSystem = new UpdateSystem(LauncherConstants.SoftwareUpdatesUri);
            _updateSystem.OnUpdateStatusChanged += updateSystem_OnUpdateStatusChanged;
            ensureAvalancheIsNotAlreadyRunning();
            loadSettingsFromConfigFile();
            _updateSystem.Start();
        }

        /// <summary>
        /// Will kill already running Avalanche instances and attempt to reset for a login attempt.
        /// Blocks for 10 seconds attempting to kill already running instances, make sure you invoke this asynchronously
        /// </summary>
        public void KillAlreadyRunningAvalancheThenLogin()
        {
            // Kills every matching process, windowed or not. Failures, such as a process that has
            // already exited, are ignored, and the loop below then checks whether any remain.
            foreach (var process in getOtherAvalancheInstances())
            {
                try
                {
                    process.Kill();
                }
                catch (Exception) { ; }
            }

            var startTime = DateTime.UtcNow;
            bool hasKilledOtherInstances = false;
            do
            {
                // Rechecks every 500 ms. Each check also kills windowless leftovers. When none
                // remain, the activity returns to AwaitingLoginDetails; otherwise the check keeps
                // AnotherAppInstanceRunning set.
                hasKilledOtherInstances = ensureAvalancheIsNotAlreadyRunning();

                if (hasKilledOtherInstances)
                    CurrentActivity = BootstrapperActivity.AwaitingLoginDetails;
                else
                    System.Threading.Thread.Sleep(500);

            } while (!hasKilledOtherInstances && DateTime.UtcNow - startTime < TimeSpan.FromSeconds(10));
        }

        List<Process> getOtherAvalancheInstances()
        {
            // Matches only the four process names listed; other client executables named in
            // getAppBinName are not looked for.
            return Utilities.GetProcessesByNameList(new List<string> {
                "AvalancheST", "AvalancheSTApp",
                "AvalancheTTX", "AvalancheTTXApp"
            });
        }

        /// <summary>
        /// Returns true when no client process with a window is left. As a side effect it kills any
        /// windowless ones and sets AnotherAppInstanceRunning when a windowed one remains.
        /// </summary>
        bool ensureAvalancheIsNotAlreadyRunning()
        {
            var processesList = getOtherAvalancheInstances();

            //if we have a process instance that has no ui, just kill it
            for (int i = processesList.Count - 1; i >= 0; --i)
            {
                var process = processesList[i];
                if (process.MainWindowHandle == IntPtr.Zero)
                {
                    try
                    {
                        process.Kill();
                        processesList.RemoveAt(i);
                    }
                    catch (Exception) { ; }
                }
            }

            if (processesList.Count > 0)
            {
                CurrentActivity = BootstrapperActivity.AnotherAppInstanceRunning;
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            // Fields are nulled after disposal, so a second Dispose call does nothing.
            if (serverActivationRequest != null)
            {
                serverActivationRequest.Dispose();
                serverActivationRequest = null;
            }
            if (_updateSystem != null)
            {
                _updateSystem.Stop();
                _updateSystem = null;
            }
        }

        #region Properties

        public BootstrapperActivity CurrentActivity
        {
            get { return currentActivity; }
            set
            {
                // Fires only on a real change and passes both the previous and the new activity.
                // Setting the same value twice raises nothing.
                if (currentActivity != value)
                {
                    var lastActivity = currentActivity;
                    currentActivity = value;
                    if (OnCurrentActivityChanged != null)
                        OnCurrentActivityChanged(this, lastActivity, currentActivity);
                }
            }
        }

        public CommandLineOptions CommandLineOptions
        {
            get { return _commandLineOptions; }
            set { _commandLineOptions = value; }
        }

        public AvalancheStartupOptions StartupOptions
        {
            get { return _startupOptions; }
            set { _startupOptions = value; }
        }

        public long DownloadTotalBytes
        {
            get { return downloadTotalBytes; }
            set
            {
                // Both byte properties share one event, so a listener reads DownloadProgressBytes
                // and DownloadTotalBytes together whenever either one changes.
                if (downloadTotalBytes != value)
                {
                    downloadTotalBytes = value;
                    fireDownloadProgressChanged();
                }
            }
        }

        void fireDownloadProgressChanged()
        {
            if (OnDownloadProgressChanged != null)
                OnDownloadProgressChanged(this, null);
        }

        public long DownloadProgressBytes
        {
            get { return downloadProgressBytes; }
            set
            {
                if (downloadProgressBytes != value)
                {
                    downloadProgressBytes = value;
                    fireDownloadProgressChanged();
                }
            }
        }

        public double InstallationPercentage
        {
            get { return installationPercentage; }
            set
            {
                // Holds a 0..1 fraction while an installer runs, or -1 for the archive path.
                if (installationPercentage != value)
                {
                    installationPercentage = value;
                    fireInstallationPercentageChanged();
                }
            }
        }

        void fireInstallationPercentageChanged()
        {
            if (OnInstallationPercentageChanged != null)
                OnInstallationPercentageChanged(this, null);
        }

        public string FailureTitle
        {
            get { return failureTitle; }
            set
            {
                if (failureTitle != value)
                {
                    failureTitle = value;
                    if (OnFailureTitleChanged != null)
                        OnFailureTitleChanged(this, null);
                }
            }
        }

        public string FailureDetails
        {
            get { return failureDetails; }
            set
            {
                if (failureDetails != value)
                {
                    failureDetails = value;
                    if (OnFailureDetailsChanged != null)
                        OnFailureDetailsChanged(this, null);
                }
            }
        }

        public string ConnectingMessage
        {
            get { return connectingMessage; }
            set
            {
                if (connectingMessage != value)
                {
                    connectingMessage = value;
                    if (OnConnectingMessageChanged != null)
                        OnConnectingMessageChanged(this, null);
                }
            }
        }

        public BootstrapperBrowser AccountManagementWebView
        {
            get { return accountsWebView; }
            set
            {
                // Detaches the handlers from the previous browser before attaching to the new one.
                // Replacing the view then leaves no handlers firing from the old instance, and
                // setting null just detaches.
                if (accountsWebView != null)
                {
                    accountsWebView.StartNavigate -= handleAccountManagementWebViewNavigating;
                    accountsWebView.Navigated -= accountsWebView_Navigated;
                }

                accountsWebView = value;

                if (accountsWebView != null)
                {
                    accountsWebView.StartNavigate += handleAccountManagementWebViewNavigating;
                    accountsWebView.Navigated += accountsWebView_Navigated;
                }
            }
        }

        void accountsWebView_Navigated(object sender, WebBrowserNavigatedEventArgs webBrowserNavigatedEventArgs)
        {
            // Runs after each completed navigation. If the page title matches one of the known
            // error-page titles, account work is treated as a failed login; any other title is
            // only written to the console.
            HtmlDocument document = accountsWebView.Document;
            if (document == null)
                return;

            if (isInvalidTitle(document.Title))
            {
                CurrentActivity = BootstrapperActivity.LoginFailed;
                return;
            }

            Console.WriteLine(document.Title);
        }

        bool isInvalidTitle(string title)
        {
			// Exact string comparison, so a title that differs in any character is not treated as
			// an error page.
			return title == ReleaseConstants.OBNOTIX_WEB_NOT_FOUND_TITLE || title =="Obnotix Management Console - Oops. Something went wrong ... sorry" ||
				title =="Oops. Something went wrong ... sorry" || title == "Obnotix Management Console - Not found";
        }

        void handleAccountManagementWebViewNavigating(object sender, BootStrapperBrowserNavigatingEventArgs e)
        {
            var returnUri = e.Url;
            // Strips the query so the page can be compared with the sign-up completion address. A
            // Url whose Query is "?a=1" loses those last 4 characters.
            string page = returnUri.AbsoluteUri.Substring(0, returnUri.AbsoluteUri.Length - returnUri.Query.Length);
            try
            {
                // The completion page carries the new account's details in its query string. These
                // become a remembered server and login before the navigation itself is handled.
                if (page == ReleaseConstants.CLOUD_SIGN_UP_COMPLETION_PAGE)
                {
                    var customer = createCustomerInformation(HttpUtility.ParseQueryString(returnUri.Query));
                    handleAccountCreationSuccess(customer);
                }

                // A navigation without the marker header is cancelled and reissued with it. The
                // reissued request carries the header, so on the next pass it goes through
                // unchanged instead of looping.
                if (e.Headers == null || !e.Headers.Contains("Style")) //we've probably come through Navigate("someurl")
                {
                    e.Cancel = true;
                    string headers = e.Headers ?? string.Empty;
                    headers += "Style: Bootstrapper\r\n";
                    // A POST body keeps a form content type, unless the incoming headers already
                    // set one.
                    if (e.PostData != null && !headers.Contains("Content-Type"))
                        headers += "Content-Type: application/x-www-form-urlencoded\r\n";

                    accountsWebView.Navigate(e.Url, "_self", e.PostData, headers);
                }
            }
            catch (Exception)
            {
                // Any error, including one from the sign-up handling above, cancels the navigation
                // and drops the UI into LoginFailed.
                e.Cancel = true;
                CurrentActivity = BootstrapperActivity.LoginFailed;
            }
        }

        /// <summary>
        /// Reads "email" and the "referrer" GUID from the query. It asks the cloud server-location
        /// service for that server's alias and builds the address as alias + "." + cloud service
        /// address.
        /// </summary>
        static Customer createCustomerInformation(NameValueCollection result)
        {
            string email = result["email"];

            var serverAddress = "";
            try
            {
                // A missing or malformed referrer, or any service error, leaves serverAddress
                // empty. addServerToList then ignores it, while the email is still kept.
                var serverGuid = Guid.Parse(result["referrer"]);
                using (var proxy = WCFClientBuilder.CreateProxy<IServerLocationService>(ReleaseConstants.OBNOTIX_CLOUD_SERVICE_ADDRESS, NetworkConstants.SERVER_MANAGER_WCF_PORT, "ServerLocation.svc", WCFHosterPreset.None).NewProxy())
                {
                    serverAddress = proxy.Object.GetServerAlias(serverGuid) + "."
                                    + ReleaseConstants.OBNOTIX_CLOUD_SERVICE_ADDRESS;
                }
            }
            catch (Exception)
            {
            }

            return new Customer("", "", email, "", "", serverAddress);
        }

        void handleAccountCreationSuccess(Customer customer)
        {
            // Only updates the in-memory list and login. They reach the config file on the next
            // successful login, through saveSuccessfulLoginAndServerName.
            addServerToList(customer.ServerAddress);
            RememberedLogin = customer.Email;
            fireAccountCreationSuccess(customer);
        }

        public event EventHandler<CustomerEventArgs> OnAccountCreationSuccess;

        void fireAccountCreationSuccess(Customer customer)
        {
            if (OnAccountCreationSuccess != null)
                OnAccountCreationSuccess(this, new CustomerEventArgs(customer));
        }

        #endregion

        public void ResetForNewLoginAttempt()
        {
            CurrentActivity = BootstrapperActivity.AwaitingLoginDetails;
        }

        public void ShowCreateNewAccountPortal()
        {
            CurrentActivity = BootstrapperActivity.CreateAccount;
            // Requires AccountManagementWebView to have been assigned first.
            AccountManagementWebView.Navigate(new Uri(ReleaseConstants.CLOUD_SIGN_UP_PAGE));
        }

        public void AttemptLogin(BootstrapperConnectionMode connectionType, string serverUri, string loginName, string loginPassword)
        {
            // The network check is skipped for local addresses, so a same-machine server can be
            // reached with no network adapter up.
            if (!NetworkUtils.IsLocalAddress(serverUri) && !NetworkInterface.GetIsNetworkAvailable())
            {
                FailureTitle = Resources.NoNetworkErrorTitle;
                FailureDetails = Resources.NoNetworkErrorDetails;
                CurrentActivity = BootstrapperActivity.LoginFailed;
                return;
            }

            if (connectionType == BootstrapperConnectionMode.Cloud)
            {
                // Starts waking the cloud server before anything else. Errors here are logged and
                // swallowed, and attemptLogin later reuses the same activation request.
                AttemptToActivateServer(serverUri);
            }
            try
            {
                attemptLogin(connectionType, serverUri, loginName, loginPassword);
            }
            catch (Exception e)
            {
                // Drops the activation request, so the next attempt builds a fresh one instead of
                // reusing a possibly broken one.
                clearServerActivationRequest();
                FailureTitle = Resources.LoginFailedErrorTitle;
                // Maintenance errors show their own message, license errors show the subscription
                // text, and everything else shows the generic cloud connection text.
                if (e is CloudMaintenanceException)
                    FailureDetails = e.Message;
                else if (e is LicenseProblemException)
                    FailureDetails = Resources.SubscriptionNotActiveErrorDetails;
                else
                    FailureDetails = Resources.CloudConnectionError;
                CurrentActivity = BootstrapperActivity.LoginFailed;
            }
        }

        void clearServerActivationRequest()
        {
            if (serverActivationRequest != null)
            {
                serverActivationRequest.Dispose();
                serverActivationRequest = null;
            }
        }

        void attemptLogin(BootstrapperConnectionMode connectionMode, string serverUri, string loginName, string loginPassword)
        {
            bool outIsNewMutex;
            // The named mutex exists only while some other process holds it. A false outIsNewMutex
            // therefore means a running client owns it. The handle is released at the end of this
            // block, before the download and launch.
            using (new Mutex(true, "R3.Avalanche.Client.ClientSystem", out outIsNewMutex))
            {
                if (!outIsNewMutex)
                {
                    FailureTitle = Resources.AvalancheAlreadyRunningErrorTitle;
                    FailureDetails = Resources.AvalancheAlreadyRunningError;
                    CurrentActivity = BootstrapperActivity.LoginFailed;
                    return;
                }
            }

            // LoggingIn and Connecting are set back to back, so listeners see both transitions in
            // order.
            CurrentActivity = BootstrapperActivity.LoggingIn;

            loginPassword = loginPassword ?? "";

            CurrentActivity = BootstrapperActivity.Connecting;

            if (connectionMode == BootstrapperConnectionMode.Cloud)
            {
                // Reuses the request AttemptLogin already started for this server, unless it
                // failed or is for another URI. It then blocks for up to ten minutes while status
                // messages flow into ConnectingMessage.
                activateCloudServer(serverUri);
                serverActivationRequest.WaitUntilActivated(TimeSpan.FromMinutes(10));
            }

            string appBinPath;

            try
            {
                appBinPath = downloadAvalancheApp(connectionMode, serverUri);
            }
            catch (EndpointNotFoundException)
            {
                FailureTitle = Resources.ServerNotContactableErrorTitle;
                FailureDetails = Resources.ServerNotContactableErrorDetails;
                CurrentActivity = BootstrapperActivity.LoginFailed;
                return;
            }
            catch (Exception)
            {
                FailureTitle = Resources.AppDownloadErrorTitle;
                FailureDetails = getAppDownloadFailureDetailsForConnectionMode(connectionMode);
                CurrentActivity = BootstrapperActivity.LoginFailed;
                return;
            }

            // With "remember me" off, the server is still stored but the login is saved as an
            // empty string.
            saveSuccessfulLoginAndServerName(rememberMeSetting ? loginName : "", serverUri);

            startAvalancheApp(connectionMode, serverUri, loginName, loginPassword, appBinPath);
        }

        string getAppDownloadFailureDetailsForConnectionMode(BootstrapperConnectionMode connectionMode)
        {
            // Any connection mode other than Server or Cloud gets empty details.
            switch (connectionMode)
            {
                case BootstrapperConnectionMode.Server:
                    return Resources.AppDownloadErrorDetailsServer;
                case BootstrapperConnectionMode.Cloud:
                    return Resources.AppDownloadErrorDetailsCloud;
            }
            return "";
        }

        ServerActivationHelper serverActivationRequest;

        void activateCloudServer(string serverUri)
        {
            // Keeps the existing request when it targets the same URI and has not failed.
            // Otherwise it disposes the old one and builds a new one wired to ConnectingMessage.
            if (serverActivationRequest != null && (!serverActivationRequest.IsFailed && serverActivationRequest.ServerUri == serverUri))
                return;

            clearServerActivationRequest();
            serverActivationRequest = new ServerActivationHelper(serverUri);
            serverActivationRequest.OnStatusMessageChanged += handleStatusMessageChanged;
        }

        void pingNetworkServer(string serverUri)
        {
            serverActivationRequest = new ServerActivationHelper(serverUri);
            serverActivationRequest.WaitUntilActivated(TimeSpan.FromSeconds(60));
        }

        void handleStatusMessageChanged(string statusMessage)
        {
            ConnectingMessage = statusMessage;
        }

        void startAvalancheApp(BootstrapperConnectionMode connectionMode, string serverUri, string loginName, string loginPassword, string appBinPath)
        {
            // downloadAvalancheApp can return a path that was never installed, for example when a
            // content-file transfer neither succeeded nor failed. That case is caught here as a
            // download error.
            if (File.Exists(appBinPath))
            {
                try
                {
                    // Set before the process starts. If launching then fails, the activity moves
                    // on to LoginFailed.
                    CurrentActivity = BootstrapperActivity.LoginSucceeded;

                    processStartupOptions();
                    var args = getAvalancheAppArguments(serverUri, loginName, loginPassword);
                    // On success the launcher kills its own process, so nothing after this line
                    // runs. A null return is reported as an execute failure.
                    if (Process.Start(appBinPath, args) != null)
                        Process.GetCurrentProcess().Kill();
                    else
                    {
                        FailureTitle = Resources.AppExecuteErrorTitle;
                        FailureDetails = Resources.AppExecuteErrorDetails;
                        CurrentActivity = BootstrapperActivity.LoginFailed;
                    }
                }
                catch (Exception e)
                {
                    FailureTitle = Resources.AppExecuteErrorTitle;
                    FailureDetails = string.Format(Resources.GeneralErrorDetails, e);
                    CurrentActivity = BootstrapperActivity.LoginFailed;
                }
            }
            else
            {
                FailureTitle = Resources.AppDownloadErrorTitle;
                FailureDetails = getAppDownloadFailureDetailsForConnectionMode(connectionMode);
                CurrentActivity = BootstrapperActivity.LoginFailed;
            }
        }

        /// <summary>
        /// [link file] --server .. --login .. --encpassword .., each value quoted and escaped for the
        /// client's command line.
        /// </summary>
        internal string getAvalancheAppArguments(string serverUri, string loginName, string loginPassword)
        {
            // Base64 output contains no quotes or backslashes, so unlike the other values it needs
            // no escapeArgument before being wrapped in quotes.
            var aesEncryptedPassword = Convert.ToBase64String(AesUtils.EncryptText(new byte[16], loginPassword));
            // With no link file, the arguments start with the leading space of the format string
            // below.
            var args = (_commandLineOptions == null || string.IsNullOrEmpty(_commandLineOptions.LinkFile) ? "" : "\"" + escapeArgument(_commandLineOptions.LinkFile) + "\"");
            args += string.Format(" --server \"{0}\" --login \"{1}\" --encpassword \"{2}\"", escapeArgument(serverUri), escapeArgument(loginName), aesEncryptedPassword);
            return args;
        }

        /// <summary>
        /// Escapes a value for placement inside double quotes on a Windows command line.
        /// Backslashes before a quote are doubled and the quote itself is escaped, so a\"b becomes
        /// a\\\"b. Trailing backslashes are doubled too, so C:\dir\ becomes C:\dir\\ and does not
        /// escape the closing quote.
        /// </summary>
        static string escapeArgument(string value)
        {
            if (value == null)
                return "";
            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        internal void saveSuccessfulLoginAndServerName(string login, string serverUri)
        {
            //we don't want duplicates
            try
            {
                // Works on a copy and moves the server to the front, then caps the list at 20. For
                // example, [A, B, C] with B becomes [B, A, C]. If rememberedServers was never
                // loaded, the copy throws and the error is only logged.
                var newSavedServers = new List<string>(rememberedServers);
                newSavedServers.Remove(serverUri);
                newSavedServers.Insert(0, serverUri);
                rememberedServers = new List<string>(newSavedServers.Take(20));

                rememberedLogin = login ?? "";
                saveSettingsToConfigFile();
            }
            catch (Exception e)
            {
                Devel.LogError(e, "There was an unexpected error saving launcher settings");
            }
        }

        string downloadAvalancheApp(BootstrapperConnectionMode connectionMode, string serverUri)
        {
            string serverAlias;
            string avClientAppPath;
            string avClientAppPath_Legacy;
            // Cloud mode may return a service on the base domain together with the server alias.
            // Otherwise the alias is null and the server itself is contacted.
            using (var proxy = getBootstrapperService(connectionMode, serverUri, out serverAlias).NewProxy())
            {
                var bootstrapper = proxy.Object;

                var transferTicket = bootstrapper.GetAvalancheAppDownloadParameters();

                string applicationName;
                Version version;
                bool cleanInstall;
                string serverVersion;
                bootstrapper.GetServerDetails(serverAlias, out applicationName, out version,
                    out cleanInstall, out serverVersion);
                
                // The server's version string is preferred, and the numeric version is used only
                // when it is null. That string names the install folder.
                var avClientAppVersion = serverVersion ?? version.ToString();
                avClientAppPath = getAppPath(applicationName, avClientAppVersion);

                // A clean install deletes the folder for this version so that the download below
                // reinstalls it. A delete failure aborts the login with an explanatory message.
                if (cleanInstall)
                {
                    var appVersionDir = getAppsDirectory(applicationName, avClientAppVersion);
                    try
                    {
                        FileUtils.DirectoryDelete(appVersionDir, false, false);
                    }
                    catch (Exception)
                    {
                        throw new ApplicationException("The existing app folder can't be deleted to make way for the new version. Please ensure Avalanche App is not already running and try again.");
                    }
                }

                // The legacy path always uses the numeric version and the legacy data root. An app
                // present there is used instead of downloading again.
                avClientAppPath_Legacy = getAppPath_Legacy(applicationName, version);

                if (!File.Exists(avClientAppPath) && !File.Exists(avClientAppPath_Legacy))
                {
                    CurrentActivity = BootstrapperActivity.Downloading;

                    // Database-stored apps come over a dedicated transfer connection. It uses the
                    // port, file token and Base64 key from the ticket and is polled every 100 ms
                    // for progress.
                    if (transferTicket.Location == FileStorageRecordLocation.Database)
                    {
                        var filename = transferTicket.Parameters[StorageTransferParameterKey.FileStorageRecordName];
                        var dataFileToken = transferTicket.Parameters[StorageTransferParameterKey.BootstrapperServiceFileToken];
                        var dataFilePort = int.Parse(transferTicket.Parameters[StorageTransferParameterKey.BootstrapperServicePort]);
                        var disclosedPassword = transferTicket.Parameters[StorageTransferParameterKey.BootstrapperServiceDisclosedPassword];
                        var details = new TransferClient(serverUri, dataFilePort, Convert.FromBase64String(disclosedPassword)).DownloadData(dataFileToken);
                        details.StartTransfer();
                        while (!details.IsFinished)
                        {
                            DownloadProgressBytes = details.SizeTransferred;
                            DownloadTotalBytes = details.TotalTransferSize;
                            Thread.Sleep(100);
                        }

                        if (!details.IsSucceeded)
                            throw new TransferFailedException();
                        // After success the final size is reported as both progress and total, so
                        // the progress bar ends full even if the last poll was short of it.
                        DownloadProgressBytes = details.TotalTransferSize;
                        DownloadTotalBytes = details.TotalTransferSize;
                        // The downloaded data is moved to a temp file named after the stored
                        // record. Its extension then decides between the installer and archive
                        // paths.
                        var tmpAvalancheClientDownloadFile = FileUtils.GetTempFileName(filename);
                        File.Move(details.DataFile, tmpAvalancheClientDownloadFile);
                        handleAvalancheClientDownloadFinished(tmpAvalancheClientDownloadFile, applicationName, avClientAppVersion);
                    }
                    else if (transferTicket.Location == FileStorageRecordLocation.ContentFile)
                    {
                        // Content-file storage goes through the shared transfer hub, with progress
                        // copied into the same two properties.
                        var details = TransferProviderHub.MainInstance.DownloadFile(null, transferTicket, null);
                        details.StartTransfer();
                        while (!details.IsFinished)
                        {
                            DownloadProgressBytes = details.SizeTransferred;
                            DownloadTotalBytes = details.TotalTransferSize;
                        }

                        if (details.IsFailed)
                            throw new ArgumentException(details.FailureMessage);
                        else if (details.IsSucceeded)
                        {
                            DownloadTotalBytes = details.TotalTransferSize;
                            DownloadProgressBytes = downloadTotalBytes;
                            fireDownloadProgressChanged();
                            handleAvalancheClientDownloadFinished(details.DataFile, applicationName, avClientAppVersion);
                        }
                    }
                }

            }

            // Falls back to the legacy path only when the current one is missing. Otherwise the
            // current path is returned even if nothing was installed there, and startAvalancheApp
            // detects that.
            if (!File.Exists(avClientAppPath) && File.Exists(avClientAppPath_Legacy))
            {
                return avClientAppPath_Legacy;
            }

            return avClientAppPath;
        }

        static WCFProxyFactory<IAvalancheBootstrapperService> getBootstrapperService(BootstrapperConnectionMode connectionMode, string serverName, out string serverAlias)
        {
            if (connectionMode == BootstrapperConnectionMode.Cloud)
            {
                // Splits the server name into a sub-domain alias and a base domain using
                // Utilities. When both parts come back, the base-domain bootstrapper service is
                // tried first.
                serverAlias = Utilities.GetSubDomain(serverName);
                var baseDomain = Utilities.GetBaseDomain(serverName);

                if (serverAlias != null && baseDomain != null)
                {
                    try
                    {
                        var bootstrapperService = WCFClientBuilder.CreateProxy<IAvalancheBootstrapperService>(baseDomain, NetworkConstants.SERVER_MANAGER_WCF_PORT, "AvalancheBootstrapper.svc");
                        // A throwaway call proves the base-domain service answers before it is
                        // returned. Any failure is logged, and the code falls through to the
                        // direct endpoint.
                        using (var proxy = bootstrapperService.NewProxy())
                            proxy.Object.GetAvalancheAppDownloadParameters();
                        return bootstrapperService;
                    }
                    catch (Exception e1)
                    {
                        Devel.CriticalWriteException(e1);
                        //ignore and attempt from target endpoint
                    }
                }
            }

            serverAlias = null;
            // The direct endpoint uses the bootstrapper port and protocol and gives back a null
            // alias.
            return WCFClientBuilder.CreateProxy<IAvalancheBootstrapperService>(serverName, NetworkConstants.BOOTSTRAPPER_SERVICE_PORT, "AvalancheBootstrapper.svc", NetworkConstants.BOOTSTRAPPER_SERVICE_PROTOCOL);

        }

        void handleAvalancheClientDownloadFinished(string avClientTempAppFile, string applicationName, string version)
        {
            CurrentActivity = BootstrapperActivity.InstallingDownload;
            Devel.LogInfo($"Finished downloading {avClientTempAppFile} for {applicationName} {version}");
            // GetExtension includes the dot, for example ".exe", so the check uses EndsWith. A
            // file with no extension returns an empty string rather than null and takes the
            // archive path.
            var extension = Path.GetExtension(avClientTempAppFile) ?? "zip";
            Devel.LogInfo($"Update extension is {extension}");
            

            if (extension.EndsWith("exe", StringComparison.OrdinalIgnoreCase))
            {
                Devel.LogInfo("This is a release build, installing update executable");
                var installerFinished = false;
                // Runs the installer silently while a second task fakes progress. Each 50 ms step
                // multiplies the remainder by 0.99, so after 100 steps (about 5 s) the bar shows 1
                // - 0.99^100, roughly 0.63, and reaches 1 only when the installer ends.
                Task.WaitAll(
                    Task.Run(() =>
                    {
                        try
                        {
                            Utilities.ExecuteShellCommand(avClientTempAppFile, "/S");
                        }
                        finally
                        {
                            // Set in finally so the progress task stops even if the installer
                            // command throws. Task.WaitAll then rethrows that error to the caller.
                            installerFinished = true;
                        }
                    }),
                    Task.Run(() =>
                    {
                        double rate = 1.0;
                        while (!installerFinished)
                        {
                            InstallationPercentage = 1 - rate;
                            rate *= 0.99; //asymptote towards 1
                            Thread.Sleep(50);
                        }
                        InstallationPercentage = 1;
                        Thread.Sleep(100);
                    }));
            }
            else
            {
                //Not an exe means it's an archive, so we unzip it
                Devel.LogInfo("This is a pre-release build, unzipping update");
                // The archive path reports -1, outside the 0..1 range the installer path uses.
                InstallationPercentage = -1;
                //we write to a temp directory so that it's only moved into place once the unzip operation is complete (which might take a while on slow computers)
                var finalDestinationAppDir = getAppsDirectory(applicationName, version);
                // Making sure the folder exists and then deleting it leaves no destination, which
                // Directory.Move needs to succeed. A previous partial install is cleared along the
                // way.
                FileUtils.EnsureDirectoryExists(finalDestinationAppDir);
                FileUtils.DirectoryDelete(finalDestinationAppDir);
                // A GUID-named folder under the temp path keeps this unpack separate from any
                // other.
                var tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                FileUtils.EnsureDirectoryExists(tempDirectory);
                ZipUtils.DecompressDirectory(avClientTempAppFile, tempDirectory, "");
                Directory.Move(tempDirectory, finalDestinationAppDir);
            }
        }

        /// <summary>
        /// Same layout as getAppPath, but under the legacy data root and with the numeric Version
        /// formatted by ToString.
        /// </summary>
        string getAppPath_Legacy(string applicationName, Version version)
        {
            string appDir = getAppsDirectory_Legacy(applicationName, version);
            string appBinName = getAppBinName(applicationName);
            return Path.Combine(appDir, appBinName);
        }

        /// <summary>
        /// Builds &lt;data root&gt;\&lt;app folder&gt;\&lt;application
        /// name&gt;\&lt;version&gt;\&lt;exe&gt;; version "2.1.0" gives a folder named 2.1.0.
        /// </summary>
        string getAppPath(string applicationName, string version)
        {
            string appDir = getAppsDirectory(applicationName, version);
            string appBinName = getAppBinName(applicationName);
            return Path.Combine(appDir, appBinName);
        }

        string getAppBinName(string applicationName)
        {
            // Only the four application names listed map to an executable. Any other name throws,
            // which attemptLogin reports as a download failure.
            switch (applicationName)
            {
                case "Avalanche ST App": return "AvalancheSTApp.exe";
                case "Avalanche TTX App": return "AvalancheTTXApp.exe";
                case "Aerodrome-X App": return "AerodromeXApp.exe";
                case "TeamReady App": return "TeamReadyApp.exe";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        string getAppsDirectory_Legacy(string applicationName, Version version)
        {
            return Path.Combine(getAppsRootDirectory_Legacy(applicationName), version.ToString());
        }

        string getAppsDirectory(string applicationName, string version)
        {
            return Path.Combine(getAppsRootDirectory(applicationName), version);
        }

        static string getAppsRootDirectory(string applicationName)
        {
            // The trailing separator in the relative part makes the result a directory path.
            // Combining with the version then appends a child folder.
            return Path.Combine(Utilities.GetUserSpecificObnotixApplicationData(), $"Avalanche Apps\\{applicationName}\\");
        }

        private static string getAppsRootDirectory_Legacy(string applicationName)
        {
            return Path.Combine(Utilities.GetUserSpecificObnotixApplicationData_Legacy(), $"Avalanche Apps\\{applicationName}\\");
        }

        /// <summary>
        /// Returns the versions found in the per-app root folder, creating the folder if absent.
        /// The list runs in the reverse of VersionUtils.CompareVersion's order.
        /// </summary>
        static List<Version> getInstalledVersions(string applicationName)
        {
            var appsRootDirectory = getAppsRootDirectory(applicationName);

            FileUtils.EnsureDirectoryExists(appsRootDirectory);

            var versions = new List<Version>();
            foreach (var dir in Directory.GetDirectories(appsRootDirectory))
            {
                var directoryInfo = new DirectoryInfo(dir);
                try
                {
                    // Names Version.Parse rejects, such as "temp" or a single number like "5", are
                    // skipped.
                    Version version = Version.Parse(directoryInfo.Name);
                    versions.Add(version);
                }
                catch (Exception)
                {
                    //do nothing, can't parse the directory name so it is not a version directory, move along
                }
            }
            versions.Sort(VersionUtils.CompareVersion);

            versions.Reverse();
            return versions;
        }

        #region User Settings Persistence

        public List<string> RememberedServers
        {
            get { return rememberedServers; }
            set { rememberedServers = value; }
        }

        /// <summary>
        /// Moves the address to the front, removing earlier copies. It edits the loaded list in
        /// place and does not write the config file.
        /// </summary>
        public void addServerToList(string serverAddress)
        {
            if (string.IsNullOrEmpty(serverAddress))
                return;
            var servers = RememberedServers;
            servers.RemoveAll(s => s.Equals(serverAddress));
            servers.Insert(0, serverAddress);
            RememberedServers = servers;
        }

        internal void loadSettingsFromConfigFile()
        {
            var settingsTable = Utilities.GetGlobalConfigValue(LOCAL_GLOBAL_CONFIG);
            // A missing login key gives an empty string, not null.
            rememberedLogin = settingsTable.ContainsKey(LAST_CONNECT_LOGIN) ? settingsTable[LAST_CONNECT_LOGIN] : "";

            // Defaults to true, and is kept when the stored value is missing or not a valid bool.
            rememberMeSetting = true;
            bool rememberSetting;
            if (settingsTable.ContainsKey(REMEMBER_ME_SETTING)
                && bool.TryParse(settingsTable[REMEMBER_ME_SETTING], out rememberSetting))
                rememberMeSetting = rememberSetting;

            rememberedServers = new List<string>();
            if (settingsTable.ContainsKey(LAST_CONNECT_SERVER))
            {
                // The stored value is comma-separated and empty entries are dropped, so "a,,b"
                // loads as [a, b]. Each entry goes through UnsubstituteStoredCloudDomain, the
                // inverse of the substitution applied when saving.
                var servers = settingsTable[LAST_CONNECT_SERVER].Split(',')
                    .Filter(name => !string.IsNullOrEmpty(name))
                    .Select(BootstrapperUtilities.UnsubstituteStoredCloudDomain);
                rememberedServers = servers.ToList();
            }
        }

        void saveSettingsToConfigFile()
        {
            // Reads the current table first, so keys this class doesn't manage are written back
            // unchanged.
            var settingsTable = Utilities.GetGlobalConfigValue(LOCAL_GLOBAL_CONFIG);

            settingsTable[LAST_CONNECT_LOGIN] = rememberedLogin;
            settingsTable[REMEMBER_ME_SETTING] = rememberMeSetting.ToString();

            // A null list saves as an empty string. Each server is passed through
            // SubstituteCloudDomainForStorage before the comma join.
            var servers = new List<string>(rememberedServers ?? new List<string>()).Select(BootstrapperUtilities.SubstituteCloudDomainForStorage).ToList();

            settingsTable[LAST_CONNECT_SERVER] = String.Join(",", servers.ToArray());
            Utilities.SetGlobalConfigValue(LOCAL_GLOBAL_CONFIG, settingsTable);
        }

        public string RememberedLogin
        {
            get { return rememberedLogin; }
            set { rememberedLogin = value; }
        }

        public bool RememberMeSetting
        {
            get { return rememberMeSetting; }
            set { rememberMeSetting = value; }
        }

        #endregion //User Settings Persistence
        #region Utils

        /// <summary>
        /// Failures are logged and swallowed, so a failed wake-up doesn't stop the login attempt
        /// that follows.
        /// </summary>
        public void AttemptToActivateServer(string serverUri)
        {
            try
            {
                activateCloudServer(serverUri);
            }
            catch (Exception e)
            {
                Devel.CriticalWriteException(e);
            }
        }

        #endregion //Utils

        public void CancelAccountCreation()
        {
            // Only resets the activity; the browser's current page is left as it is.
            CurrentActivity = BootstrapperActivity.AwaitingLoginDetails;
        }
    }
}
