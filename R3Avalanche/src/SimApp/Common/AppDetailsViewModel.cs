/*
 * A start-menu entry that wraps one AppDetails record. It exposes the menu name and icon for
 * binding, plus a command to start the application. Running the command hides the menu first and
 * then asks the start menu's TaskStarter to start the app. An AppStartException is shown to the
 * user as an info message rather than propagated.
 */
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using RelayCommand = GalaSoft.MvvmLight.Command.RelayCommand;
using R3.Avalanche.Client.Common;
using R3.Avalanche.Controls;
using R3.Avalanche.Plugin;
using R3.Avalanche.SimApp.Common;
using R3.Avalanche.Utils;

namespace R3.Avalanche.SimApp.Common
{
    /// <summary>
    /// Model object for an application entry in the start menu.
    /// </summary>
    public class AppDetailsViewModel : ViewModelBase
    {
        private readonly StartMenuViewModel _startMenuModel;
        private AppDetails _appDetails;
        private readonly RelayCommand _startApplicationCommand;

        public AppDetailsViewModel(StartMenuViewModel startMenuModel, AppDetails appDetails)
        {
            _startApplicationCommand = new RelayCommand(startApplication_Execute);

            _startMenuModel = startMenuModel;
            _appDetails = appDetails;
        }

        private void startApplication_Execute()
        {
            // The menu is hidden before the launch is attempted, so it stays closed even when
            // starting fails.
            _startMenuModel.IsMenuShowing = false;
            try
            {
                _startMenuModel.TaskStarter.StartApp(_appDetails);
            }
            catch (AppStartException ex)
            {
                Utilities.ShowInfo(string.Format("{0}: {1}", ex.AppName, ex.Message));
            }
        }

        public RelayCommand StartApplicationCommand
        {
            get { return _startApplicationCommand; }
        }

        public string AppMenuName
        {
            get { return _appDetails.AppMenuName; }
        }

        public ImageSource AppIcon
        {
            // Falls back to the shared default icon when the app supplies none. A new WPF image is
            // converted on every read of this property.
            get { return WpfUtils.ConvertWinFormsImageToWPFImage((_appDetails.AppIcon != null) ? _appDetails.AppIcon : SimAppResources.DefaultAppIcon, 0); }
        }
    }
}
