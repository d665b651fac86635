/*
 * A WPF popup window that brings a notification into the bottom-right corner of the user's screen
 * and closes itself when done. The static ShowNotification helpers build the window, copy title,
 * text, data, callbacks and timeout into the view model, and show it. On load the layout moves
 * from the Hidden to the Showing visual state; reaching Showing starts a hide timer, and going
 * back to Hidden finishes the notification and closes the window. Mouse hover can keep it open or
 * bring it back, and the view model's commands end it through the same finish routine.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls
{
    public partial class TaskbarNotifierWpf
    {
        readonly TaskbarNotifierViewModel _viewModel;
        bool _keepVisibleOnMouseOver;
        bool _reShowOnMouseOver;
        TaskbarNotificationType _notificationType;
        /// <summary>
        /// Set once the finish routine runs, so hiding and closing happen once even though Close
        /// and handleNotificationFinished call each other.
        /// </summary>
        bool _isNotificationEnded;

        public TaskbarNotifierWpf()
        {
            InitializeComponent();
            _keepVisibleOnMouseOver = true;
            _reShowOnMouseOver = true;
            _viewModel = new TaskbarNotifierViewModel
            {
                NotificationFinishedAction = handleNotificationFinished
            };
            DataContext = _viewModel;
            NotificationType = TaskbarNotificationType.Unknown;

            // The window is placed against the bounds of screen 0, converted by the DPI helpers,
            // and raised by the reserved space at the bottom of the main screen.
            var userWorkingArea = WpfUtils.ToRect(DisplayManager.GetUserScreen(0).Bounds);
            var mainScreenReservedSpace = DisplayManager.MainScreenReservedSpace;

            Left = WindowsUtils.ApplyDpiScaleX(userWorkingArea.Right) - Width;
            Top = WindowsUtils.ApplyDpiScaleY(userWorkingArea.Bottom) - Height - WindowsUtils.ApplyDpiScaleY(mainScreenReservedSpace.Bottom);

            // Starts in Hidden without a transition; the Loaded handler later animates into
            // Showing, which also makes the window visible.
            VisualStateManager.GoToElementState(LayoutRoot, HiddenState.Name, useTransitions: false);
        }

        public static TaskbarNotifierWpf ShowNotification(string titleText, string contentText)
        {
            // Defaults to an eight-second stay with no data and no callbacks.
            return ShowNotification(titleText, contentText, TimeSpan.FromSeconds(8));
        }
        public static TaskbarNotifierWpf ShowNotification(string titleText, string contentText, TimeSpan timeToStay)
        {
            return ShowNotification(titleText, contentText, timeToStay, null, null, null);
        }
        /// <summary>
        /// All properties are set before Show, so the view model already holds the timeout and
        /// callbacks when reaching Showing starts the timer.
        /// </summary>
        public static TaskbarNotifierWpf ShowNotification(string titleText, string contentText, TimeSpan timeToStay, object notificationData, Action<object> onTriggeredAction, Action<object> onClosedAction)
        {
            var notifier = new TaskbarNotifierWpf
            {
                TitleText = titleText,
                ContentText = contentText,
                NotificationData = notificationData,
                TriggerNotificationAction = onTriggeredAction,
                CloseNotificationAction = onClosedAction,
                TimeToStay = timeToStay
            };
            notifier.Show();
            return notifier;
        }

        /// <summary>
        /// Runs once the window handle exists; when the window is not backed by an HwndSource the
        /// cast gives null and the render mode is left alone.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Fixes slow win7/win2008 rendering
            var source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
                source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;

            base.OnSourceInitialized(e);
        }

        public void Close()
        {
            // The finish routine calls Close again; because the flag is already set by then, that
            // inner call goes straight to base.Close.
            handleNotificationFinished();
            base.Close();
        }

        public TimeSpan TimeToStay
        {
            get { return _viewModel.TimeToStay; }
            set { _viewModel.TimeToStay = value; }
        }

        void handleNotificationFinished()
        {
            if (!_isNotificationEnded)
            {
                _isNotificationEnded = true;
                VisualStateManager.GoToElementState(LayoutRoot, HiddenState.Name, useTransitions: false);
                Close();
            }
        }

        public string TitleText
        {
            get { return _viewModel.TitleText; }
            set { _viewModel.TitleText = value; }
        }

        public string ContentText
        {
            get { return _viewModel.ContentText; }
            set { _viewModel.ContentText = value; }
        }

        public object NotificationData
        {
            get { return _viewModel.NotificationData; }
            set { _viewModel.NotificationData = value; }
        }

        public Action<object> TriggerNotificationAction
        {
            get { return _viewModel.TriggerNotificationAction; }
            set { _viewModel.TriggerNotificationAction = value; }
        }

        public Action<object> CloseNotificationAction
        {
            get { return _viewModel.CloseNotificationAction; }
            set { _viewModel.CloseNotificationAction = value; }
        }

        public bool KeepVisibleOnMouseOver
        {
            get { return _keepVisibleOnMouseOver; }
            set { _keepVisibleOnMouseOver = value; }
        }

        public bool ReShowOnMouseOver
        {
            get { return _reShowOnMouseOver; }
            set { _reShowOnMouseOver = value; }
        }

        public TaskbarNotificationType NotificationType
        {
            get { return _notificationType; }
            set { _notificationType = value; }
        }

        /// <summary>
        /// The window becomes visible as soon as the Showing state starts, so its transition can be
        /// seen.
        /// </summary>
        void VisualStateGroup_OnCurrentStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            if ((e.NewState != null) && (e.NewState.Name == ShowingState.Name))
                Visibility = Visibility.Visible;
        }
        void VisualStateGroup_OnCurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            // Only two transitions matter: Hidden to Showing starts the stay timer, Showing to
            // Hidden ends the notification; other state changes are ignored.
            if (e.OldState?.Name == HiddenState.Name && e.NewState?.Name == ShowingState.Name)
                scheduleHideAfter(_viewModel.TimeToStay);
            else if (e.OldState?.Name == ShowingState.Name && e.NewState?.Name == HiddenState.Name)
                handleNotificationFinished();
        }

        void scheduleHideAfter(TimeSpan delayBeforeHide)
        {
            // MaxValue means stay until closed; Task.Delay would also reject a delay this long.
            if (delayBeforeHide == TimeSpan.MaxValue)
                return;
            // The delay completes on a thread-pool thread, so the state change is marshalled back
            // through the Dispatcher. Each call starts its own independent timer.
            Task.Delay(delayBeforeHide).ContinueWith(_ =>
                Dispatcher.Invoke(() =>
                {
                    // Hovering over the button only skips this particular hide; leaving the button
                    // schedules a fresh one.
                    if (!(button.IsMouseOver && _keepVisibleOnMouseOver))
                        VisualStateManager.GoToElementState(LayoutRoot, HiddenState.Name, useTransitions: true);
                })
            );
        }

        void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            // With re-show enabled, hovering sends the layout to Showing, and coming from Hidden
            // that also starts a new stay timer.
            if (_reShowOnMouseOver)
                VisualStateManager.GoToElementState(LayoutRoot, ShowingState.Name, useTransitions: true);
        }

        void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restarts the countdown when the pointer leaves, unless the notification is meant to
            // stay until closed.
            if (_viewModel.TimeToStay != TimeSpan.MaxValue)
                scheduleHideAfter(_viewModel.TimeToStay);
        }

        void TaskbarNotifierWpf_OnLoaded(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToElementState(LayoutRoot, ShowingState.Name, useTransitions: true);
        }
    }
}
