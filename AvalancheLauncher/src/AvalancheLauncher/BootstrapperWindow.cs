/*
 * Connects the login window to the BootstrapperViewController found in its XAML resources and to
 * that controller's BootstrapManager. The constructor subscribes to controller events, binds
 * routed commands to the controller's handlers and puts the window into its first visual state.
 * After that, activity changes become visual-state transitions, and UI input flows back into the
 * controller: the typed password, the chosen connection-mode tab and Enter-key navigation.
 * OnApplyTemplate picks the tab and the field to focus, Loaded starts the entrance animations, and
 * OnClosed shuts down the controller before the core.
 */
using R3.Avalanche;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms.Integration;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace AvalancheLauncher {
    public partial class BootstrapperWindow : Window {
        /// <summary>
        /// Taken from the window resources, so XAML bindings and this code-behind share one
        /// controller object.
        /// </summary>
        readonly BootstrapperViewController _viewController;
        /// <summary>
        /// Cached reference to the controller's own BootstrapManager; options and the web view are
        /// passed to it directly.
        /// </summary>
        readonly BootstrapManager _bootstrapManager;
        /// <summary>
        /// Stays null until CommandLineOptions is set with a non-empty LinkFile.
        /// </summary>
        AvalancheStartupOptions _startupOptions;
        Storyboard _firstRunAnimation;
        Storyboard _startupAnimation;
        CommandLineOptions _commandLineOptions;

        public BootstrapperWindow() {
            InitializeComponent();
            launcherVersionText.Text = Assembly.GetEntryAssembly().GetName().Version.ToString();
            // Both storyboards are window resources; window_Loaded and the skip button start and
            // stop them.
            this._firstRunAnimation = (Storyboard)this.FindResource("firstRunAnimation");
            this._startupAnimation = (Storyboard)this.FindResource("startupAnimation");

            this._viewController = (BootstrapperViewController)this.FindResource("ViewController");
            this._viewController.OnCurrentActivityChanged += handleCurrentActivityChanged;
            this._viewController.PropertyChanged += handleViewControllerPropertyChanged;
            this._bootstrapManager = _viewController.BootstrapManager;

            // The manager is handed the window's webBrowser control to use as its account
            // management web view.
            this._bootstrapManager.AccountManagementWebView = webBrowser;

            // Each CanExecute handler on the controller decides whether its command, and any
            // button bound to it, is enabled.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, _viewController.CloseExecuted, this._viewController.CloseCanExecute));
            CommandBindings.Add(new CommandBinding(BootstrapperViewController.LoginCommand, _viewController.LoginCommandExecuted, this._viewController.LoginCommandCanExecute));
            CommandBindings.Add(new CommandBinding(BootstrapperViewController.CancelLoginCommand, _viewController.CancelLoginCommandExecuted, this._viewController.CancelLoginCommandCanExecute));
            CommandBindings.Add(new CommandBinding(BootstrapperViewController.TryAgainCommand, _viewController.TryAgainCommandExecuted, this._viewController.TryAgainCommandCanExecute));
            CommandBindings.Add(new CommandBinding(BootstrapperViewController.OfflineModeCommand, _viewController.OfflineModeCommandExecuted, this._viewController.OfflineModeCommandCanExecute));
            CommandBindings.Add(new CommandBinding(BootstrapperViewController.RestartAppCommand, _viewController.RestartAppCommandExecuted, this._viewController.RestartAppCommandCanExecute));

            // Shows the controller's current activity without animation, so the window opens
            // already in that state.
            updateCurrentActivityUI(false);

            stagingOverlay.Visibility = BootstrapperUtilities.IsStagingSite ? Visibility.Visible : Visibility.Collapsed;

            // A product name containing "Aerodrome" swaps in the alternate backdrop and replaces
            // both the window icon and the image with the AerodromeX icon; otherwise the avalanche
            // backdrop is shown.
            var isAeroDrome = LauncherConstants.ProductName.Contains("Aerodrome");
            aerodromeXBackdrop.Visibility = isAeroDrome ? Visibility.Visible : Visibility.Collapsed;
            avalancheBackdrop.Visibility = isAeroDrome ? Visibility.Collapsed : Visibility.Visible;
            if (isAeroDrome) {
                var aeroIconSource = AvalancheLauncherDLL.Properties.Resources.AerodromeXIcon.ToImageSource();
                Icon = aeroIconSource;
                image.Source = aeroIconSource;
            }

            copyrightText.Text = LauncherConstants.ApplyToMessage(copyrightText.Text);

            // With no server chosen yet, the first server-list entry is preselected; an empty list
            // leaves ServerUri empty, so focusMostImportantEmptyInputField later switches to the
            // private server tab.
            if (string.IsNullOrEmpty(this._viewController.ServerUri) && this._viewController.ServerList.Count > 0) {
                this._viewController.ServerUri = this._viewController.ServerList[0];
            }

            // Starts in the no-update state without animation; handleViewControllerPropertyChanged
            // switches it later.
            VisualStateManager.GoToElementState(LayoutRoot, NoUpdatesAvailable.Name, false);
            lookingForCloudBubble.Visibility = System.Windows.Visibility.Hidden;
            lookingForServerBubble.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Only ShouldShowSoftwareUpdateArea is acted on, and its state change is animated; every
        /// other property change is ignored.
        /// </summary>
        void handleViewControllerPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "ShouldShowSoftwareUpdateArea") {
                VisualStateManager.GoToElementState(
                    LayoutRoot,
                    _viewController.ShouldShowSoftwareUpdateArea ? UpdateAvailable.Name : NoUpdatesAvailable.Name,
                    true);
            }
        }

        /// <summary>
        /// A null value is ignored and the earlier options stay in place. Non-null options always
        /// reach the manager, but startup options are parsed and passed on only when LinkFile is
        /// non-empty.
        /// </summary>
        public CommandLineOptions CommandLineOptions {
            get { return _commandLineOptions; }
            set {
                if (value == null) {
                    return;
                }
                _commandLineOptions = value;
                this._bootstrapManager.CommandLineOptions = value;
                if (string.IsNullOrEmpty(value.LinkFile)) {
                    return;
                }
                this._startupOptions = AvalancheStartupOptions.ParseFileByPath(value.LinkFile);
                this._bootstrapManager.StartupOptions = this._startupOptions;
            }
        }

        public bool IsFirstRun { get; set; }

        /// <summary>
        /// Selecting index 0 first puts the cloud tab forward; the focus step below may then move
        /// to the private server tab.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            this.connectionModeTabControl.SelectedIndex = 0;

            this.focusMostImportantEmptyInputField();
        }

        /// <summary>
        /// Chooses the cloud tab's fields unless ServerUri is empty or not a cloud address, in
        /// which case the private server fields are used. It then focuses the first empty one in
        /// the order address, user name, password. Example: a cloud ServerUri with the company ID
        /// filled but no login focuses cloudLoginTextBox.
        /// </summary>
        void focusMostImportantEmptyInputField() {
            var addressBoxToFocus = companyIdTextBox;
            var userNameBoxToFocus = cloudLoginTextBox;
            var passwordBoxToFocus = cloudPasswordTextBox;

            if (string.IsNullOrEmpty(_viewController.ServerUri) || !BootstrapperUtilities.IsCloudServerAddress(_viewController.ServerUri)) {
                this.connectionModeTabControl.SelectedItem = connectToPrivateServerPage;
                addressBoxToFocus = serverAddressTextBox;
                userNameBoxToFocus = localServerLoginTextBox;
                passwordBoxToFocus = localServerPasswordTextBox;
            }

            if (string.IsNullOrWhiteSpace(addressBoxToFocus.Text)) {
                focusComboBox(addressBoxToFocus);
                return;
            }

            if (string.IsNullOrWhiteSpace(userNameBoxToFocus.Text)) {
                userNameBoxToFocus.Focus();
                return;
            }

            passwordBoxToFocus.Focus();
        }

        /// <summary>
        /// The focus call is queued to a thread-pool thread, which runs comboBox.Focus() through
        /// WpfInvoker.InvokeAndWait on this window, so focusing does not happen inside the current
        /// call.
        /// </summary>
        void focusComboBox(ComboBox comboBox) {
            ThreadPool.QueueUserWorkItem(
                x =>
                WpfInvoker.InvokeAndWait(this,
                    () => comboBox.Focus()));
        }

        /// <summary>
        /// The base handler runs first, then the controller shuts down, then CoreUtils.DoShutdown
        /// runs.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);

            this._viewController.Shutdown();

            CoreUtils.DoShutdown();
        }

        void handleCurrentActivityChanged(object sender, EventArgs e) {
            // Dispatcher.Invoke runs the update synchronously on the window's thread whichever
            // thread raised the event. Transitions are animated here, unlike the constructor's
            // initial call.
            Dispatcher.Invoke(new Action<bool>(updateCurrentActivityUI), true);
        }

        /// <summary>
        /// Each activity maps to the visual state of the same name. An activity without a case
        /// throws ArgumentOutOfRangeException, so a new activity value needs both a case and a
        /// matching state.
        /// </summary>
        void updateCurrentActivityUI(bool animateTransition) {
            switch (_viewController.CurrentActivity) {
                case BootstrapperActivity.AwaitingLoginDetails:
                    VisualStateManager.GoToElementState(LayoutRoot, StateAwaitingLoginDetails.Name, animateTransition);
                    break;

                case BootstrapperActivity.LoggingIn:
                    VisualStateManager.GoToElementState(LayoutRoot, StateLoggingIn.Name, animateTransition);
                    break;

                case BootstrapperActivity.LoginSucceeded:
                    VisualStateManager.GoToElementState(LayoutRoot, StateLoginSucceeded.Name, animateTransition);
                    break;

                case BootstrapperActivity.LoginFailed:
                    VisualStateManager.GoToElementState(LayoutRoot, StateLoginFailed.Name, animateTransition);
                    break;

                case BootstrapperActivity.Downloading:
                    VisualStateManager.GoToElementState(LayoutRoot, StateDownloading.Name, animateTransition);
                    break;

                case BootstrapperActivity.InstallingDownload:
                    VisualStateManager.GoToElementState(LayoutRoot, StateInstallingDownload.Name, animateTransition);
                    break;

                case BootstrapperActivity.Connecting:
                    VisualStateManager.GoToElementState(LayoutRoot, StateConnecting.Name, animateTransition);
                    break;

                case BootstrapperActivity.AnotherAppInstanceRunning:
                    VisualStateManager.GoToElementState(LayoutRoot, StateAnotherAppInstanceRunning.Name, animateTransition);
                    break;

                case BootstrapperActivity.CreateAccount:
                    VisualStateManager.GoToElementState(LayoutRoot, StateCreateAccount.Name, animateTransition);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        void window_MouseDown(object sender, MouseButtonEventArgs e) {
            // A left-button press lets the user drag the window around.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Enter in a login box moves focus to the password box of the same mode and marks the key
        /// handled. Other keys and other senders pass through untouched.
        /// </summary>
        void loginTextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                if (sender == this.cloudLoginTextBox) {
                    this.cloudPasswordTextBox.Focus();
                    e.Handled = true;
                    return;
                }

                if (sender == this.localServerLoginTextBox) {
                    this.localServerPasswordTextBox.Focus();
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Enter in a password box runs the login button's command when the current mode's server
        /// box has text, and otherwise focuses that box. The key is marked handled in both cases.
        /// </summary>
        void passwordTextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                var serverBoxForCurrentConnectionMode = this.getServerAddressBoxForCurrentConnectionMode();
                if (serverBoxForCurrentConnectionMode.Text.Length > 0) {
                    this.loginButton.Command.Execute(null);
                }
                else {
                    serverBoxForCurrentConnectionMode.Focus();
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and can't be bound, so each change is
        /// copied to the view controller here.
        /// </summary>
        void passwordTextBox_PasswordChanged(object sender, RoutedEventArgs e) {
            // InitializeComponent runs before _viewController is assigned, so if this handler is
            // raised during it, the handler does nothing.
            if (_viewController == null) {
                return;
            }

            _viewController.LoginPassword = ((PasswordBox)sender).Password;
        }

        ComboBox getServerAddressBoxForCurrentConnectionMode() {
            // Cloud maps to the company ID box and Server to the server address box; any other
            // mode throws.
            switch (_viewController.ConnectionMode) {
                case BootstrapperConnectionMode.Cloud:
                    return companyIdTextBox;
                case BootstrapperConnectionMode.Server:
                    return serverAddressTextBox;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        void serverTextBox_KeyDown(object sender, KeyEventArgs e) {
            // Enter in a server box runs the login command straight away and consumes the key.
            if (e.Key == Key.Return) {
                this.loginButton.Command.Execute(null);
                e.Handled = true;
            }
        }

        void createAnAccountButton_Click(object sender, RoutedEventArgs e) {
            this._viewController.ShowCreateNewAccountPortal();
        }

        void cancelAccountCreationButton_Click(object sender, RoutedEventArgs e) {
            this._viewController.CancelAccountCreation();
        }

        void createAccountBrowser_Navigating(object sender, NavigatingCancelEventArgs e) {
            // The progress bar stays visible from the start of a navigation until
            // createAccountBrowser_Navigated hides it.
            createAccountProgressBar.Visibility = Visibility.Visible;
        }

        void createAccountBrowser_Navigated(object sender, NavigationEventArgs e) {
            createAccountProgressBar.Visibility = Visibility.Collapsed;
        }

        void connectionModeTabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // Same null guard as the password handler, since setting the tab selection during load
            // can raise this event.
            if (_viewController == null) {
                return;
            }

            // Index 0 is the cloud tab and any other index means Server mode.
            _viewController.ConnectionMode =
                connectionModeTabControl.SelectedIndex == 0
                    ? BootstrapperConnectionMode.Cloud
                    : BootstrapperConnectionMode.Server;

            // Marking the event handled keeps SelectionChanged from bubbling to enclosing
            // selectors.
            e.Handled = true;
        }

        void connectToAServerButton_Click(object sender, RoutedEventArgs e) {
            if (_viewController == null) {
                return;
            }

            // Changing the selected page raises connectionModeTabControl_SelectionChanged, which
            // updates ConnectionMode.
            this.connectionModeTabControl.SelectedItem = this.connectToPrivateServerPage;
        }

        void connectToCloudButton_Click(object sender, RoutedEventArgs e) {
            if (_viewController == null) {
                return;
            }

            this.connectionModeTabControl.SelectedItem = this.connectToCloudPage;
        }

        void window_ContentRendered(object sender, EventArgs e) {
        }

        void window_Loaded(object sender, RoutedEventArgs e) {
            // The fade-in starts once the first-run animation completes or is skipped.
            if (IsFirstRun) {
                // When the first-run animation completes, the startup animation begins.
                this._firstRunAnimation.Completed += (object o, EventArgs args) => {
                    this._startupAnimation.Begin();
                };

                // The storyboard is begun as controllable on LayoutRoot so that
                // skipFirstRunAnimationButton_Click can stop it.
                this._firstRunAnimation.Begin(LayoutRoot, true);
            }
            else {
                this._startupAnimation.Begin();
            }
        }

        void skipFirstRunAnimationButton_Click(object sender, RoutedEventArgs e) {
            // Stops the first-run storyboard on LayoutRoot and starts the startup animation at
            // once instead of waiting for Completed.
            this._firstRunAnimation.Stop(LayoutRoot);
            this._startupAnimation.Begin();
        }
    }
}
