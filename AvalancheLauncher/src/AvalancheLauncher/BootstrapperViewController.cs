/*
 * View model behind a launcher's startup and login screen, built around one BootstrapManager that
 * it creates, starts and later disposes. The constructor subscribes to the manager's events. The
 * handlers move each change onto the UI thread and turn it into property-change notifications or
 * command requeries. Login fields are dependency properties whose changes make WPF re-check
 * command availability. Each routed-command handler enables itself from the manager's
 * CurrentActivity and forwards the action to the manager. Software-update state drives three
 * derived display properties and a RelayCommand that starts the update in the background.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AvalancheLauncherDLL;
using R3.Avalanche.Client.Common;
using R3.Avalanche.Controls;
using R3.Avalanche.Types;
using CommandManager = System.Windows.Input.CommandManager;

namespace AvalancheLauncher {
    public class BootstrapperViewController : ViewModelBase
    {
        /// <summary>
        /// Changes to ServerUri, LoginName and LoginPassword call
        /// CommandManager.InvalidateRequerySuggested. That makes LoginCommandCanExecute run again
        /// as the user types.
        /// </summary>
        public static readonly DependencyProperty ServerUriProperty = 
			DependencyProperty.Register("ServerUri", typeof(string), typeof(BootstrapperViewController), new PropertyMetadata(handleServerUriChanged));
        public static readonly DependencyProperty LoginNameProperty = 
			DependencyProperty.Register("LoginName", typeof(string), typeof(BootstrapperViewController), new PropertyMetadata(handleLoginNameChanged));
        public static readonly DependencyProperty LoginPasswordProperty = 
			DependencyProperty.Register("LoginPassword", typeof(string), typeof(BootstrapperViewController), new PropertyMetadata(handleLoginPasswordChanged));
		/// <summary>
		/// Unlike the text fields, a change here is written straight through to the manager's
		/// RememberMeSetting rather than requerying commands.
		/// </summary>
		public static readonly DependencyProperty RememberLoginProperty = 
			DependencyProperty.Register("RememberLogin", typeof(bool), typeof(BootstrapperViewController), new PropertyMetadata(handleRememberLoginChanged));
		/// <summary>
		/// Defaults to BootstrapperConnectionMode.Server. Its change callback does nothing, so the
		/// value only matters when LoginCommandExecuted reads it.
		/// </summary>
		public static readonly DependencyProperty ConnectionModeProperty = 
			DependencyProperty.Register("ConnectionMode", typeof(BootstrapperConnectionMode), typeof(BootstrapperViewController), new PropertyMetadata(BootstrapperConnectionMode.Server, handleConnectionModeChanged));
        
		/// <summary>
		/// Created in the constructor and released only through Shutdown, which disposes it.
		/// </summary>
		private readonly BootstrapManager bootstrapManager;
        private RelayCommand _applySoftwareUpdateCommand;
		
		/// <summary>
		/// Each routed command pairs with a public ...CanExecute and ...Executed method below. Most
		/// of those gate on CurrentActivity.
		/// </summary>
		public static RoutedCommand LoginCommand =
			new RoutedCommand("Login", typeof(BootstrapperViewController));
		public static RoutedCommand CancelLoginCommand =
			new RoutedCommand("CancelLogin", typeof(BootstrapperViewController));
		public static RoutedCommand TryAgainCommand =
			new RoutedCommand("TryAgain", typeof(BootstrapperViewController));
		public static RoutedCommand OfflineModeCommand =
			new RoutedCommand("OfflineMode", typeof(BootstrapperViewController));
		public static RoutedCommand RestartAppCommand =
			new RoutedCommand("RestartApp", typeof(BootstrapperViewController));

        /// <summary>
        /// Raised on the UI thread after every activity change, with null EventArgs, once commands
        /// have been requeried.
        /// </summary>
        public event EventHandler OnCurrentActivityChanged;

        public BootstrapperViewController()
		{   
            // Every handler is attached before Start below, so events the manager raises once it
            // starts reach this view model.
            bootstrapManager = new BootstrapManager();
            bootstrapManager.OnCurrentActivityChanged += handleCurrentActivityChanged;
            bootstrapManager.OnDownloadProgressChanged += handleDownloadProgressChanged;
			bootstrapManager.OnInstallationPercentageChanged += handleInstallationPercentageChanged;
            bootstrapManager.OnFailureTitleChanged += handleFailureTitleChanged;
            bootstrapManager.OnFailureDetailsChanged += handleFailureDetailsChanged;
            bootstrapManager.OnConnectingMessageChanged += handleConnectingMessageChanged;
            bootstrapManager.OnAccountCreationSuccess += handleAccountCreationSuccess;
            bootstrapManager.OnServerListChanged += handleServerListChanged;
		    bootstrapManager.OnUpdateStatusChanged += handleUpdateStatusChanged;
            
            // In the designer the manager is created and wired but not started.
            if (!DesignerProperties.GetIsInDesignMode(this))
			{
                bootstrapManager.Start();
            }

		    // Fills LoginName and RememberLogin from the manager's remembered values at
		    // construction. The activity handler repeats this on later returns to the login state.
		    populateDefaultLoginDetails();
            _applySoftwareUpdateCommand = new RelayCommand(applySoftwareUpdate_Execute, applySoftwareUpdate_CanExecute);
		}

        private bool applySoftwareUpdate_CanExecute()
        {
            // The update can be applied only while updates are available but not yet downloading
            // or applied.
            return bootstrapManager.SoftwareUpdateStatus == SoftwareUpdateStatus.UpdatesAvailable;
        }

        private void applySoftwareUpdate_Execute()
        {
            // ApplySoftwareUpdate runs on a thread-pool task, so the UI thread does not wait for
            // it.
            Task.Run(() => bootstrapManager.ApplySoftwareUpdate());
        }

        private void handleUpdateStatusChanged()
        {
            // Requerying the command and raising property notifications go through the dispatcher,
            // because the status change may be reported off the UI thread.
            WpfInvoker.Invoke(Dispatcher, new Action(() =>
            {
                invalidateSoftwareUpdateCommands();
                invalidateSoftwareUpdateProperties();
            }));
        }
        
        public RelayCommand ApplySoftwareUpdateCommand { get { return _applySoftwareUpdateCommand; } }
        public bool ShouldShowSoftwareUpdateArea
        {
            get
            {
                // Any status not listed throws ArgumentOutOfRangeException from this getter. A new
                // enum member needs a case here and in SoftwareUpdateText.
                switch (bootstrapManager.SoftwareUpdateStatus)
                {
                    case SoftwareUpdateStatus.NotYetChecked:
                    case SoftwareUpdateStatus.NoUpdates:
                        return false;
                    case SoftwareUpdateStatus.UpdatesAvailable:
                    case SoftwareUpdateStatus.UpdatesDownloading:
                    case SoftwareUpdateStatus.UpdatesDownloaded:
                    case SoftwareUpdateStatus.UpdatesApplying:
                    case SoftwareUpdateStatus.UpdatesApplied:
                    case SoftwareUpdateStatus.UpdatesFailed:
                        return true;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        /// <summary>
        /// Mirrors the command's CanExecute, so the button is shown exactly when the command is
        /// enabled.
        /// </summary>
        public bool ShouldShowSoftwareUpdateButton
        {
            get { return applySoftwareUpdate_CanExecute(); }
        }

        public string SoftwareUpdateText
        {
            get
            {
                switch (bootstrapManager.SoftwareUpdateStatus)
                {
                    case SoftwareUpdateStatus.NotYetChecked:
                        return "Checking for updates...";
                    case SoftwareUpdateStatus.NoUpdates:
                        return "No updates available";
                    case SoftwareUpdateStatus.UpdatesAvailable:
                        return "An update is available for Avalanche Launcher. Please install at a convenient time. Installation may take a few minutes.";
                    case SoftwareUpdateStatus.UpdatesDownloading:
                        return "Downloading updates...";
                    case SoftwareUpdateStatus.UpdatesDownloaded:
                    // The downloaded and applying states share one message, so the view shows no
                    // separate step between them.
                    case SoftwareUpdateStatus.UpdatesApplying:
                        return "Applying updates...";
                    case SoftwareUpdateStatus.UpdatesApplied:
                        return "Starting new version...";
                    case SoftwareUpdateStatus.UpdatesFailed:
                        return "Updates failed to install. The error details are available in the Avalanche Launcher logs.";
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void invalidateSoftwareUpdateCommands()
        {
            _applySoftwareUpdateCommand.RaiseCanExecuteChanged();
        }

        private void invalidateSoftwareUpdateProperties()
        {
            // The names are plain strings and must match the property names exactly, or the bound
            // views will not refresh.
            RaisePropertyChanged("ShouldShowSoftwareUpdateArea", "SoftwareUpdateText", "ShouldShowSoftwareUpdateButton");
        }

        private void handleServerListChanged(object sender, EventArgs e)
        {
            // One notification covers the properties derived from the manager's remembered
            // servers, including PrivateServerList and CompanyIdList.
            RaisePropertyChanged("RememberedServers", "PrivateServerList", "CompanyIdList");
        }
        public BootstrapManager BootstrapManager
        {
            get { return bootstrapManager; }
        }

        public string LoginName
        {
            get { return (string) GetValue(LoginNameProperty); }
            set { SetValue(LoginNameProperty, value); }
        }

        public string LoginPassword
        {
            get { return (string) GetValue(LoginPasswordProperty); }
            set { SetValue(LoginPasswordProperty, value); }
        }

        public string ServerUri
        {
            get { return (string)GetValue(ServerUriProperty); }
            set { SetValue(ServerUriProperty, value); }
        }

		public BootstrapperConnectionMode ConnectionMode
		{
			get { return (BootstrapperConnectionMode)GetValue(ConnectionModeProperty); }
			set { SetValue(ConnectionModeProperty, value); }
		}

		public bool RememberLogin
		{
			get { return (bool)GetValue(RememberLoginProperty); }
			set { SetValue(RememberLoginProperty, value); }
		}

        public BootstrapperActivity CurrentActivity
        {
            get { return bootstrapManager.CurrentActivity; }
        }

		public double DownloadPercentage
		{
            // Gives a fraction from 0 to 1, not a percent. For example, 25 of 100 bytes yields
            // 0.25. When the total is 0 or less it returns 0, which avoids dividing by a zero
            // total.
            get { return bootstrapManager.DownloadTotalBytes > 0 ? ((double)bootstrapManager.DownloadProgressBytes / (double)bootstrapManager.DownloadTotalBytes) : 0; }
		}

		public double InstallationPercentage
		{
            // A negative manager value means progress is not reported. It is shown as 0, and
            // DoesInstallationSupportProgress below becomes false.
            get { return bootstrapManager.InstallationPercentage < 0 ? 0 : bootstrapManager.InstallationPercentage; }
		}

        public bool DoesInstallationSupportProgress
        {
            get { return bootstrapManager.InstallationPercentage >= 0; }
        }

		public string FailureDetails
		{
			// The manager's raw text passes through LauncherConstants.ApplyToMessage before
			// display, as with FailureTitle and ConnectingMessage.
			get { return LauncherConstants.ApplyToMessage(bootstrapManager.FailureDetails);}
		}

		public string FailureTitle
		{
			get { return LauncherConstants.ApplyToMessage(bootstrapManager.FailureTitle); }
		}

		public string ConnectingMessage
		{
			get { return LauncherConstants.ApplyToMessage(bootstrapManager.ConnectingMessage); }
		}

        public List<string> ServerList
        {
            get { return bootstrapManager.RememberedServers; }
        }

        public List<string> CompanyIdList
        {
            get
            {
                // CompanyIdList and PrivateServerList split the remembered servers with
                // IsCloudServerAddress. Cloud addresses are reduced to their company id; the rest
                // are kept as given. Each read builds a new list.
                return bootstrapManager.RememberedServers
                    .Where(BootstrapperUtilities.IsCloudServerAddress).Select(BootstrapperUtilities.GetCompanyIdFromServerAddress)
                    .ToList();
            }
        }

        public List<string> PrivateServerList
        {
            get
            {
                return bootstrapManager.RememberedServers
                    .Where(s => !BootstrapperUtilities.IsCloudServerAddress(s))
                    .ToList();
            }
        }

	    /// <summary>
	    /// Dependency-property callbacks are static, so they act on the instance passed in as o, or
	    /// on the global CommandManager.
	    /// </summary>
	    private static void handleLoginNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
	    {
		    CommandManager.InvalidateRequerySuggested();
	    }

		private static void handleLoginPasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			CommandManager.InvalidateRequerySuggested();
		}

		private static void handleServerUriChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
            CommandManager.InvalidateRequerySuggested();
		}

		private static void handleConnectionModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
		}

		private static void handleRememberLoginChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var us = (BootstrapperViewController)o;
			// e.NewValue is boxed, matching the bool type registered for RememberLogin.
			us.bootstrapManager.RememberMeSetting = (bool) e.NewValue;
		}

        private void handleCurrentActivityChanged(object sender, BootstrapperActivity oldActivity, BootstrapperActivity newActivity)
        {
            // Dispatcher.Invoke blocks the manager's calling thread until this block has run on
            // the UI thread.
            Dispatcher.Invoke(() =>
            {
                if (newActivity == BootstrapperActivity.AwaitingLoginDetails)
                {
                    // Coming back from a failed login, the typed name stays and only the password
                    // is cleared. Coming from any other activity, the remembered name and setting
                    // are loaded again.
                    if (oldActivity != BootstrapperActivity.LoginFailed)
                    {
                        populateDefaultLoginDetails();
                    }
                    else
                    {
                        LoginPassword = "";
                    }
                }

                // All the CanExecute handlers depend on CurrentActivity, so buttons would stay
                // stale without this requery.
                CommandManager.InvalidateRequerySuggested();
                fireCurrentActivityChanged();
            });
        }

        private void populateDefaultLoginDetails()
        {
            // Writing these dependency properties triggers their change callbacks, so
            // RememberLogin is also written back to the manager.
            LoginName = bootstrapManager.RememberedLogin;
            RememberLogin = bootstrapManager.RememberMeSetting;
        }

        private void handleDownloadProgressChanged(object sender, EventArgs eventArgs)
        {
            // This handler and the three after it only re-raise the matching property on the UI
            // thread. The getters then read the current values from the manager.
            Dispatcher.Invoke(() => RaisePropertyChanged("DownloadPercentage"));
        }

		private void handleInstallationPercentageChanged(object sender, EventArgs eventArgs)
		{
			Dispatcher.Invoke(() => RaisePropertyChanged("InstallationPercentage", "DoesInstallationSupportProgress"));
		}

        private void handleFailureTitleChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() => RaisePropertyChanged("FailureTitle"));
        }

        private void handleFailureDetailsChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() => RaisePropertyChanged("FailureDetails"));
        }

        private void handleConnectingMessageChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() => RaisePropertyChanged("ConnectingMessage"));
        }

        private void fireCurrentActivityChanged()
        {
            // Without subscribers the event is null, so it is raised only when someone is
            // listening.
            if (OnCurrentActivityChanged != null)
            {
                OnCurrentActivityChanged(this, null);
            }
        }

		public void LoginCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
            // Login needs the AwaitingLoginDetails state plus a non-blank name and server. An
            // empty password is allowed.
            e.CanExecute = bootstrapManager.CurrentActivity == BootstrapperActivity.AwaitingLoginDetails &&
                           !String.IsNullOrWhiteSpace(LoginName) && 
                           !String.IsNullOrWhiteSpace(ServerUri);
		}
		
        public async void LoginCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// without the following wrapper, WPF swallows the exceptions
			var serverUri = ServerUri;
			var loginName = LoginName;
			var loginPassword = LoginPassword;
		    var connectionMode = ConnectionMode;

            // AttemptLogin runs on a background task. Awaiting it rethrows any exception here on
            // the UI context instead of leaving it unobserved.
            Task bootstrapManagerAttemptLoginTask = Task.Factory.StartNew(() => bootstrapManager.AttemptLogin(connectionMode, serverUri, loginName, loginPassword));
	        try
	        {
	            await bootstrapManagerAttemptLoginTask;
	        }
	        catch (Exception) // When returning Backup Error Details after exception, make sure failure details are correct 
	        {
                // After a failed attempt the view is told to re-read FailureDetails, so it shows
                // whatever the manager recorded.
                RaisePropertyChanged("FailureDetails");
	        }
		}

		public void CancelLoginCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only while a login is in progress. Executing it just shows a message and
			// does not stop the attempt.
			e.CanExecute = CurrentActivity == BootstrapperActivity.LoggingIn;
		}

		public void CancelLoginCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			MessageBox.Show("Cancel not possible at this time");
		}


		public void TryAgainCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CurrentActivity == BootstrapperActivity.LoginFailed;
		}

		public void TryAgainCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// The manager is left to move back to a state where login can be tried again. The
			// activity handler then clears the password.
			bootstrapManager.ResetForNewLoginAttempt();
		}



		
		public void RestartAppCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Offered only when the manager reports another instance already running.
			e.CanExecute = CurrentActivity == BootstrapperActivity.AnotherAppInstanceRunning;
		}

		public void RestartAppCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			bootstrapManager.KillAlreadyRunningAvalancheThenLogin();
		}
		public void OfflineModeCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Offline mode is enabled in the same state as login.
			e.CanExecute = CurrentActivity == BootstrapperActivity.AwaitingLoginDetails;
		}
      
        public void OfflineModeCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
		}
        public void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Closing ends the whole application in any activity, since CloseCanExecute always
            // allows it.
            Application.Current.Shutdown();
        }

        public void CloseCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public void Shutdown()
		{

		    // Releases the manager created in the constructor. Nothing here recreates it, so this
		    // instance should not be used afterwards.
		    bootstrapManager.Dispose();
		}

	    public void AttemptToActivateServer(string serverUri)
	    {
	        bootstrapManager.AttemptToActivateServer(serverUri);
	    }

        public void ShowCreateNewAccountPortal()
        {
            bootstrapManager.ShowCreateNewAccountPortal();
        }

        public void CancelAccountCreation()
        {
            // The dialog defaults to No, so only an explicit Yes stops account creation.
            if (MessageBox.Show("Are you sure you want to stop creating your new account?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                bootstrapManager.CancelAccountCreation();
            }
        }

        private void handleAccountCreationSuccess(object sender, CustomerEventArgs e)
        {
            var customer = e.Customer;
            LoginName = customer.Email;
            // The server box gets the company id taken from the new account's server address, not
            // the full address.
            ServerUri = BootstrapperUtilities.GetCompanyIdFromServerAddress(customer.ServerAddress);
            //... and password will already be available in typed form

            // next step, attempt to log in
            bootstrapManager.RememberedLogin = customer.Email;
            // Storing the email as the remembered login and returning to AwaitingLoginDetails
            // leaves the screen ready for the user to log in with the new account.
            bootstrapManager.CurrentActivity = BootstrapperActivity.AwaitingLoginDetails;
        }
    }
}
