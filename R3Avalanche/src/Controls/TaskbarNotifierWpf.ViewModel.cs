/*
 * Holds the state and commands bound by the WPF taskbar notification window: title, content, a
 * showing flag and the callbacks supplied by the caller. Triggering runs the trigger, close and
 * finished callbacks in that order, and closing runs close then finished; the first two receive
 * NotificationData and any null callback is skipped. The window sets NotificationFinishedAction to
 * its own shutdown routine, so either command ends the notification.
 */
using System;
using R3.Avalanche.Client.Common;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls
{
    public class TaskbarNotifierViewModel : ViewModelBase
    {
        #region Member variables

        bool _isShowing;
        string _titleText;
        string _contentText;
        readonly RelayCommand _triggerNotificationCommand;
        readonly RelayCommand _closeNotificationCommand;
        Action<object> _triggerNotificationAction;
        Action<object> _closeNotificationAction;
        Action _notificationFinishedAction;

        #endregion

        #region Public interface
        
        public TaskbarNotifierViewModel()
        {
            _triggerNotificationCommand = new RelayCommand(triggerNotification_Execute);
            _closeNotificationCommand = new RelayCommand(closeNotification_Execute);
        }
        
        void closeNotification_Execute()
        {
            _closeNotificationAction?.Invoke(NotificationData);
            _notificationFinishedAction?.Invoke();
        }
        void triggerNotification_Execute()
        {
            _triggerNotificationAction?.Invoke(NotificationData);
            _closeNotificationAction?.Invoke(NotificationData);
            _notificationFinishedAction?.Invoke();
        }

        public RelayCommand TriggerNotificationCommand
        {
            get { return _triggerNotificationCommand; }
        }
        public RelayCommand CloseNotificationCommand
        {
            get { return _closeNotificationCommand; }
        }

        public bool IsShowing
        {
            get { return _isShowing; }
            set
            {
                _isShowing = value;
                RaisePropertyChanged("IsShowing");
            }
        }

        public string TitleText
        {
            get { return _titleText; }
            set
            {
                _titleText = value;
                // HasTitle is computed from the title, so both property names are passed to the
                // change notification.
                RaisePropertyChanged("TitleText", "HasTitle");
            }
        }
        public string ContentText
        {
            get { return _contentText; }
            set
            {
                _contentText = value;
                RaisePropertyChanged("ContentText");
            }
        }
        public bool HasTitle
        {
            get { return !string.IsNullOrEmpty(_titleText); }
        }

        /// <summary>
        /// Plain auto-properties without change notification; the window reads TimeToStay when the
        /// Showing state is reached.
        /// </summary>
        public TimeSpan TimeToStay { get; set; }
        public object NotificationData { get; set; }
        public Action<object> TriggerNotificationAction
        {
            get { return _triggerNotificationAction; }
            set
            {
                _triggerNotificationAction = value;
                // The trigger command is signalled whenever its action is replaced, since what the
                // command runs depends on it.
                _triggerNotificationCommand.RaiseCanExecuteChanged();
            }
        }
        public Action<object> CloseNotificationAction
        {
            get { return _closeNotificationAction; }
            set { _closeNotificationAction = value; }
        }

        public Action NotificationFinishedAction
        {
            get { return _notificationFinishedAction; }
            set { _notificationFinishedAction = value; }
        }
        #endregion

        #region Presentation helper

        /// <summary>
        /// Returns a fixed name when Devel.IsDesignerRuntime() is true, otherwise
        /// ProductDetails.ApplicationFriendlyName.
        /// </summary>
        public string ProductName
        {
            get
            {
                if (Devel.IsDesignerRuntime())
                    return "Avalanche Development";
                return ProductDetails.ApplicationFriendlyName;
            }
        }
        #endregion
    }
}
