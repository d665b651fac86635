/*
 * Checks a release feed for newer launcher versions in the background and, on request, downloads
 * and applies them through a Squirrel UpdateManager, then restarts the app. Start hands the check
 * to the thread pool. The check creates the manager, stores the update info and the newer
 * releases, and sets a status that raises OnUpdateStatusChanged. UpdateNow, ApplySoftwareUpdate,
 * ReleasesText and GetReleaseNotes all read that shared state, so they depend on a check having
 * succeeded first, and Stop or a restart disposes the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Squirrel;

namespace AvalancheLauncherDLL
{
    public class UpdateSystem
    {
        private readonly string _updatesUri;
        /// <summary>
        /// Starts as NotYetChecked and stays there if the check throws, since the catch in start
        /// never sets it.
        /// </summary>
        private SoftwareUpdateStatus _updateStatus;
        private bool _isUpdateOutsideMaintenancePeriod;

        private UpdateManager _updateManager;
        private UpdateInfo _updateInfo;
        /// <summary>
        /// Holds only releases newer than the installed version; it stays null until a check finds
        /// some.
        /// </summary>
        private List<ReleaseEntry> _updatesAwaitingInstall;

        public event Action OnUpdateStatusChanged;

        public UpdateSystem(string updatesUri)
        {
            _updateStatus = SoftwareUpdateStatus.NotYetChecked;

            // Normalizes the feed address to absolute form; a relative or malformed string makes
            // the Uri constructor throw here, before any check runs.
            _updatesUri = new Uri(updatesUri).AbsoluteUri;
        }

        public SoftwareUpdateStatus SoftwareUpdateStatus => _updateStatus;
        public bool IsUpdateOutsideMaintenancePeriod => _isUpdateOutsideMaintenancePeriod;

        private void fireUpdateStatusChanged()
        {
            OnUpdateStatusChanged?.Invoke();
        }

        public void Start()
        {
            // Fire-and-forget: the caller returns at once, and status events later fire on a
            // thread-pool thread, not on the caller's thread.
            Task.Run(start);
        }

        private async Task start()
        {
            await Task.Delay(2000); // This aids logging

            try
            {
                _updateManager = new UpdateManager(_updatesUri, AvalancheLauncher.LauncherConstants.LauncherAppName);
                _updateInfo = await _updateManager.CheckForUpdate();

                var currentVersion = _updateManager.CurrentlyInstalledVersion();
                R3.Avalanche.Utils.Devel.LogInfo($"Checking for updates against version {currentVersion}...");

                // For example, with 1.2.0 installed and ReleasesToApply holding 1.2.0 and 1.3.0,
                // only 1.3.0 is kept and the status becomes UpdatesAvailable; with only 1.2.0
                // listed, the status becomes NoUpdates.
                if (_updateInfo.ReleasesToApply.Any(update => update.Version > currentVersion))
                {
                    _isUpdateOutsideMaintenancePeriod = false;
                    _updatesAwaitingInstall = _updateInfo
                        .ReleasesToApply
                        .Where(update => update.Version > currentVersion)
                        .ToList();

                    setUpdateStatus(SoftwareUpdateStatus.UpdatesAvailable);
                    return;
                }

                setUpdateStatus(SoftwareUpdateStatus.NoUpdates);
            }
            catch (Exception ex)
            {
                // Errors are only logged; no status change is raised, so listeners see no event.
                R3.Avalanche.Utils.Devel.LogError(ex, "There was an error checking or installing updates");
            }
        }

        private void setUpdateStatus(SoftwareUpdateStatus newStatus)
        {
            _updateStatus = newStatus;
            fireUpdateStatusChanged();
        }

        public void Stop()
        {
            if (_updateManager != null)
            {
                _updateManager.Dispose();
                _updateManager = null;
            }
        }

        public async void UpdateNow()
        {
            // Any other status, including NotYetChecked, makes the call return without effect.
            if (_updateStatus == SoftwareUpdateStatus.UpdatesAvailable)
            {
                if (_isUpdateOutsideMaintenancePeriod)
                {
                    throw new ApplicationException("The latest version was released outside your subscription period. Please update your subscription to get the latest version.");
                }
                else
                {
                    setUpdateStatus(SoftwareUpdateStatus.UpdatesDownloading);
                    // Pairing the download with a half-second delay keeps the Downloading status
                    // for at least 500 ms, even when the download finishes sooner.
                    await Task.WhenAll(Task.Delay(500), _updateManager.DownloadReleases(_updatesAwaitingInstall));
                    setUpdateStatus(SoftwareUpdateStatus.UpdatesApplying);
                    await _updateManager.ApplyReleases(_updateInfo, handleUpdateProgress);
                    setUpdateStatus(SoftwareUpdateStatus.UpdatesApplied);
                    // The Applied status stays set for a second before the manager is disposed and
                    // the restart is requested.
                    await Task.Delay(1000);
                    _updateManager.Dispose();
                    UpdateManager.RestartApp();
                }
            }
        }

        public string ReleasesText
        {
            get
            {
                if (_updatesAwaitingInstall == null || !_updatesAwaitingInstall.Any())
                    return "No updates available";
                
                var releaseBuilder = new StringBuilder();
                // Releases are listed oldest first, each as a header and its notes between
                // separator lines, followed by a blank line.
                foreach(var release in _updatesAwaitingInstall.OrderBy(r=>r.Version))
                {
                    releaseBuilder.AppendFormat("Release {0}: \r\n", release.Version);
                    releaseBuilder.AppendLine("=========================================");
                    releaseBuilder.AppendLine(GetReleaseNotes(release));
                    releaseBuilder.AppendLine("=========================================");
                    releaseBuilder.AppendLine();
                }

                return releaseBuilder.ToString();
            }
        }

        public List<ReleaseEntry> AvailableSoftwareUpdates => _updatesAwaitingInstall;
        
        public SoftwareUpdateStatus Status => _updateStatus;

        private void handleUpdateProgress(int progress)
        {
            R3.Avalanche.Utils.Devel.LogInfo("Update progress: {0}", progress);
        }
        
        
        /// <summary>
        /// Unlike UpdateNow, it does not check the status first, so it relies on a check having
        /// filled _updatesAwaitingInstall and _updateInfo.
        /// </summary>
        public async void ApplySoftwareUpdate(bool restartAfterApply, Action<int> progress = null)
        {
            setUpdateStatus(SoftwareUpdateStatus.UpdatesDownloading);
            await _updateManager.DownloadReleases(_updatesAwaitingInstall);
            setUpdateStatus(SoftwareUpdateStatus.UpdatesDownloaded);
            await Task.Delay(1000);
            setUpdateStatus(SoftwareUpdateStatus.UpdatesApplying);

            R3.Avalanche.Utils.Devel.LogInfo("Applying software update from {0} to {1}...", 
                _updateInfo.CurrentlyInstalledVersion.Version, 
                _updateInfo.FutureReleaseEntry.Version);
            
            await _updateManager.ApplyReleases(_updateInfo, progress);
            
            R3.Avalanche.Utils.Devel.LogInfo("Successfully applied software update from {0} to {1}.", 
                _updateInfo.CurrentlyInstalledVersion.Version, 
                _updateInfo.FutureReleaseEntry.Version);

            if (restartAfterApply)
            {
                R3.Avalanche.Utils.Devel.LogInfo("Launcher will now restart to use the updated software...");
                _updateManager.Dispose();
                try
                {
                    R3.Avalanche.Utils.Devel.LogInfo("Restarting now...");
                    UpdateManager.RestartApp();
                    R3.Avalanche.Utils.Devel.LogInfo("Restarting complete");
                }
                catch (Exception ex)
                {
                    // Don't let one failed squirrel application prevent another application from trying again
                    R3.Avalanche.Utils.Devel.LogWarning(ex, "Could not restart app automatically");
                    // If the restart throws, the process still ends with exit code 0.
                    Environment.Exit(0);
                }
            }
            else
            {
                // Without a restart the manager stays alive, so RestartApp can use it later.
                setUpdateStatus(SoftwareUpdateStatus.UpdatesApplied);
            }
        }

        public void RestartApp()
        {
            _updateManager.Dispose();

            try
            {
                UpdateManager.RestartApp();
                // The process ends through Environment.Exit(0) whether or not the restart call
                // throws; on success it first waits five seconds.
                Thread.Sleep(5000);
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // Don't let one failed squirrel application prevent another application from trying again
                R3.Avalanche.Utils.Devel.LogWarning(ex, "Could not restart app automatically");
            }
            Environment.Exit(0);
        }

        public string GetReleaseNotes(ReleaseEntry release)
        {
            // Notes are looked up in the packages folder under the manager's root app directory,
            // so the manager from a check must exist.
            var packagesDir = System.IO.Path.Combine(_updateManager.RootAppDirectory, "packages");
            try
            {
                return release.GetReleaseNotes(packagesDir);
            }
            catch (System.IO.FileNotFoundException)
            {
                // A missing package file yields this fixed text instead of an exception; other IO
                // errors still propagate.
                return "Release notes not available until update has been downloaded";
               // Can happen if update hasn't been downloaded.
            }
        }
    }
}
