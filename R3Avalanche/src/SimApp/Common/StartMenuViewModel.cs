using System.Collections.ObjectModel;
using R3.Avalanche.Apps;
using R3.Avalanche.Client.Common;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.SimApp.Common
{
    /// <summary>
    /// Model of the simulated start menu: whether it is showing, the applications it lists and the
    /// task starter its entries start them with.
    /// </summary>
    public class StartMenuViewModel : ViewModelBase
    {
        private bool _isMenuShowing;
        private IAppTaskStarter _taskStarter;
        private readonly ObservableCollection<AppDetailsViewModel> _applications = new ObservableCollection<AppDetailsViewModel>();

        public bool IsMenuShowing
        {
            get { return _isMenuShowing; }
            set
            {
                if (_isMenuShowing == value)
                    return;
                _isMenuShowing = value;
                RaisePropertyChanged("IsMenuShowing");
            }
        }

        public IAppTaskStarter TaskStarter
        {
            get { return _taskStarter; }
            set { _taskStarter = value; }
        }

        public ObservableCollection<AppDetailsViewModel> Applications
        {
            get { return _applications; }
        }

        /// <summary>
        /// Replaces the listed applications with those available in the start menu, in the order given.
        /// </summary>
        public void RegisterAvailableApps(AppDetails[] availableApps)
        {
            _applications.Clear();
            foreach (var appDetails in availableApps)
            {
                if (appDetails.AvailableInStartMenu)
                    _applications.Add(new AppDetailsViewModel(this, appDetails));
            }
        }
    }
}
