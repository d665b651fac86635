/*
 * Lists the update packages offered by a package manager and lets the user download, install or
 * side-load them, or renew an expired maintenance licence. The package manager's list-changed
 * event and every button end in refreshUI, which rebuilds the list and re-derives the buttons and
 * panels from the selected package's State. Server refreshes and licence renewal run as background
 * or progress-dialog work, and UI changes go back through GuiAction or GuiThreadInvoker. The form
 * subscribes to the manager in its constructor and must unsubscribe and drop the manager when it
 * closes.
 */
using System;
using System.Windows.Forms;
using R3.Avalanche.Controls;
using R3.Avalanche.External;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.UpdateSystem;

namespace R3.Avalanche.Updates
{
    public partial class UpdateForm : Form
    {
        /// <summary>
        /// Set to null in FormClosing, which is why refreshUI treats a null manager as "form is
        /// gone" and returns.
        /// </summary>
        IPackageManager packageManager;
        /// <summary>
        /// Holds the transfer started by downloadPackage so that closing the form can cancel a
        /// download that is still running.
        /// </summary>
        TransferDetails downloadTransfer = null;

        public UpdateForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The event subscription made here is only removed in UpdateForm_FormClosing. The first
        /// refreshUI fills the list from whatever AvailablePackages holds before any server
        /// refresh.
        /// </summary>
        public UpdateForm(IPackageManager packageManager, IObnotixLicenseManager licenseManager)
            : this()
        {
            this.packageManager = packageManager;
            this.licenseManager = licenseManager;

            packageManager.OnPackageListChanged += updateManager_OnUpdateListChanged;

            refreshUI();

        }

        private void UpdateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close reports OK, the same result the Close button sets.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                DialogResult = DialogResult.OK;
            }
            if (downloadTransfer != null)
            {
                downloadTransfer.Cancel();
            }
            // Unsubscribing before nulling the field stops later list changes from reaching a
            // closed form.
            packageManager.OnPackageListChanged -= updateManager_OnUpdateListChanged;
            packageManager = null;
        }

        private void updateManager_OnUpdateListChanged()
        {
            // refreshUI checks InvokeRequired itself as well, so it is safe whichever thread
            // raises the event.
            GuiAction.Do(() =>
                {
                    refreshUI();
                }
            );
        }

        private void updateListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            refreshButtonUI();
        }

        IObnotixLicenseManager licenseManager;

        private void refreshUI()
        {
            // Called from a worker thread, it re-posts itself to the UI thread and returns, so the
            // code below touches controls only from the UI thread.
            if (InvokeRequired)
            {
                GuiThreadInvoker.CallSafely(this, () =>
                {
                    this.refreshUI();
                }
                    );
                return;
            }

            // Guards against events or queued calls that arrive after the form has closed or been
            // disposed.
            if (packageManager == null) return;
            if (IsDisposed) return;

            var packages = packageManager.AvailablePackages;
            // BeginUpdate and EndUpdate suppress repainting while the list is rebuilt. Clearing
            // the items also clears the selection.
            updateListBox.BeginUpdate();
            updateListBox.Items.Clear();
            foreach (var package in packages)
            {
                // Each item wraps one package together with the manager, and getSelectedPackage
                // reads the package back through the item's Package property.
                updateListBox.Items.Add(new MonitoredPackageListItem(packageManager, package));
            }
            updateListBox.EndUpdate();

            // After the rebuild nothing is selected, so both action buttons end up disabled here
            // until the user picks an item.
            refreshButtonUI();

            refreshActivationGUI();
            // Every list rebuild also hides the busy animation and shows the empty-list panel when
            // there are no packages.
            updateGuiForServerRefreshFinish(null);
        }

        private void refreshButtonUI()
        {
            MonitoredPackageDetails selectedPackage = getSelectedPackage();
            // Downloading is offered for a New package and for a retry after DownloadFailed.
            // Installing is offered only once the package is Downloaded.
            downloadAndInstallButton.Enabled = selectedPackage != null &&
                ((selectedPackage.State == PackageState.New) ||
                (selectedPackage.State == PackageState.DownloadFailed));
            installPackageButton.Enabled = selectedPackage != null && selectedPackage.State == PackageState.Downloaded;

            // Both buttons sit at the same spot (528, 66), so exactly one is shown. For a
            // Downloaded package the install button is shown. In every other case, including no
            // selection, the download button is shown, possibly disabled.
            if (installPackageButton.Enabled && !downloadAndInstallButton.Enabled)
            {
                installPackageButton.Show();
                downloadAndInstallButton.Hide();
            }
            else
            {
                downloadAndInstallButton.Show();
                installPackageButton.Hide();
            }
        }

        private void installUpdatePackageOfflineButton_Click(object sender, EventArgs e)
        {
            var dialog = new OpenFileDialog();
            // The extension fills both {0} slots and produces the description and pattern pair
            // that OpenFileDialog expects on either side of the bar.
            dialog.Filter = string.Format("Obnotix Update file (*{0})| *{0}", ".avupdate");
            dialog.CheckFileExists = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The inner catch turns installation errors into a Failure result shown by the
                // progress dialog. This outer catch covers exceptions raised by
                // ProgressDialog.Execute itself.
                try
                {
                    var selected_file = dialog.FileName;
                    ProgressDialog.Execute(
                        (progressDisplay) =>
                        {
                            try
                            {
                                packageManager.InstallLocalPackage(selected_file);

                                return new ProgressActionResult(ProgressActionResultType.SilentSuccess,
                                                         "Installation succeeeded",
                                                         "Your update has been successfully installed");
                            }
                            catch (Exception ex)
                            {
                                return new ProgressActionResult(ProgressActionResultType.Failure,
                                                         "Update Installation Failed",
                                                         ex.Message);
                            }
                        }, this, "Installing update package", "Package Installation");
                }
                catch (Exception ex)
                {
                    Utilities.ShowError(ex.Message);
                }

            }
        }

        private void downloadAndInstallButton_Click(object sender, EventArgs e)
        {
            var package_details = getSelectedPackage();
            if (package_details != null)
            {
                ProgressDialog.Execute(
                    (progressDisplay) =>
                    {
                        // Installation runs only when the download result is not a failure, and
                        // the download's failure result is passed back to the dialog unchanged.
                        var progressAction = downloadPackage(progressDisplay, package_details);
                        if (progressAction.IsFailure)
                        {
                            return progressAction;
                        }
                        return installPackage(progressDisplay, package_details);
                    }, this, "Downloading and installing update", "Updating", allow_cancel: true);
            }
        }

        private MonitoredPackageDetails getSelectedPackage()
        {
            // The as-cast gives null both for no selection and for an item of another type.
            var selectedItem = updateListBox.SelectedItem as MonitoredPackageListItem;
            if (selectedItem == null) return null;
            return selectedItem.Package;
        }

        private void installPackageButton_Click(object sender, EventArgs e)
        {
            var package_details = getSelectedPackage();
            if (package_details != null)
            {
                performInstallPackage(package_details);
            }
        }

        private void performInstallPackage(MonitoredPackageDetails package_details)
        {
            // Callers already skip a null selection, so this throw is only reached from a new
            // caller that passes null.
            if (package_details == null) throw new ArgumentException("Cannot install a non-existent package");

            ProgressDialog.Execute(
                (progressDisplay) =>
                {
                    return installPackage(progressDisplay, package_details);
                }, this, "Downloading and installing update", "Updating");
        }

        private void refreshUpdatesFromServerButton_Click(object sender, EventArgs e)
        {
            // RefreshUpdatesFromServer runs on a pool thread so that the network call does not
            // freeze the form.
            ThreadPoolInvoker.Queue(refreshUpdates);
        }

        private ProgressActionResult downloadPackage(IProgressActionDisplay progressDisplay, MonitoredPackageDetails package_details)
        {
            if (package_details != null)
            {
                var info = package_details.Info;

                // The licence check comes before any transfer starts. A package released even one
                // day after MaintenanceUntil fails with no download attempted.
                if (info.FormattedReleaseDate > packageManager.MaintenanceUntil)
                {
                    return new ProgressActionResult(ProgressActionResultType.Failure, "Maintenance Renewal Required",
                            "This update was released outside of your licensed maintenance period. Please contact Obnotix for information on extended maintenance packs.");
                }

                var package_id = info.PackageID;
                try
                {
                    downloadTransfer = packageManager.DownloadPackage(package_id);
                }
                catch (Exception ex)
                {
                    // Clearing the field stops FormClosing from cancelling a transfer that never
                    // started.
                    downloadTransfer = null;
                    return new ProgressActionResult(ProgressActionResultType.Failure,
                                             "Download Failed",
                                             "There was a problem downloading the update. The message was:\r\n" + ex.Message);
                }
                downloadTransfer.StartTransfer();
                // Starting from MinValue makes the first loop pass report progress at once.
                var last_time = DateTime.MinValue;
                while (downloadTransfer.IsFinished == false)
                {
                    if (progressDisplay.IsCancelled)
                    {
                        downloadTransfer.Cancel();
                        break;
                    }
                    // Reports at most every 500 ms. With the 100 ms sleep that is about one report
                    // in five passes, and a rate of 51,200 bytes/sec is shown as "50.0 KB/sec".
                    if (DateTime.UtcNow - last_time > TimeSpan.FromMilliseconds(500))
                    {
                        progressDisplay.SetMessageText(string.Format("Downloading update ({0:0.0} KB/sec)", downloadTransfer.TransferRateBytesPerSeconds / 1024.0));
                        progressDisplay.SetProgress((float)downloadTransfer.TransferPercentage);
                        last_time = DateTime.UtcNow;
                    }
                    // Pending window messages of this thread are processed between polls, and the
                    // sleep sets the polling interval to about 100 ms.
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                // The list is rebuilt once the transfer ends, so the item states and the two
                // buttons reflect the download result without this method waiting for it.
                GuiAction.DoWithoutBlocking(() => { this.refreshUI(); });

                if (downloadTransfer.IsSucceeded)
                {
                    progressDisplay.SetMessageText("Download complete");
                    progressDisplay.SetProgress(1.0f);
                }

                // The transfer's own outcome is checked first, failed before cancelled. After that
                // the package State decides, and a result matching none of these cases is logged
                // with both states and reported as a generic failure.
                if (downloadTransfer.IsFailed)
                {
                    return new ProgressActionResult(ProgressActionResultType.Failure,
                            "Download Failed",
                            "There was a problem downloading the update:\r\n" + downloadTransfer.FailureMessage);
                }
                    if (downloadTransfer.IsCancelled)
                    {
                        // Cancellation uses SilentFailure, while every other download problem uses
                        // Failure.
                        return new ProgressActionResult(ProgressActionResultType.SilentFailure,
                                                        "Download Cancelled",
                                                        "The download for update has been cancelled :\r\n" +
                                                        downloadTransfer.FailureMessage);
                    }

                    if (package_details.State == PackageState.DownloadFailed)
                    {
                        return new ProgressActionResult(ProgressActionResultType.Failure,
                                                        "Download Failed",
                                                        "There was a problem downloading the update:\r\n" +
                                                        package_details.FailureMessage);
                    }
                    // A package still New after the transfer finished is reported as cancelled.
                    if (package_details.State == PackageState.New)
                    {
                        return new ProgressActionResult(ProgressActionResultType.Failure,
                                "Download Canceled",
                                "The download was canceled.");
                    }
                    if (package_details.State == PackageState.Downloaded)
                    {
                        return new ProgressActionResult(ProgressActionResultType.Success,
                                 "Download Successful",
                                "The update was downloaded successfully.");
                    }
                    var state = string.Format("package state = {0} state = {1}", package_details.State, downloadTransfer);
                    Devel.CriticalWriteLine("Failed to download update: \r\n" + state);
                    return new ProgressActionResult(ProgressActionResultType.Failure,
                            "Download Failed",
                            "There was a problem downloading the update. Please try again.");
                }
            // Reached only when package_details is null. Every non-null path returns inside the
            // block above.
            throw new ArgumentException("Update package not specified");
        }

        private ProgressActionResult installPackage(IProgressActionDisplay progressDisplay, MonitoredPackageDetails package_details)
        {
            if (package_details != null)
            {
                var package_id = package_details.Info.PackageID;
                try
                {
                    // Errors from InstallPackage become a Failure result carrying the exception
                    // message rather than escaping into the progress dialog.
                    progressDisplay.SetMessageText("Installing update...");
                    packageManager.InstallPackage(package_id);
                    return new ProgressActionResult(ProgressActionResultType.Success,
                                             "Update Successful",
                                             "Your update has successfully been installed.");
                }
                catch (Exception e)
                {
                    return new ProgressActionResult(ProgressActionResultType.Failure,
                                             "Update Failed",
                                             e.Message);
                }
            }
            throw new ArgumentException("Package details not provided");
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            // Shown as a window of its own (not a dialog), the result alone does not close it.
            Close();
        }

        private void updateListBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // The list is owner-drawn with variable item heights, so both painting and measuring
            // are handed to PaintingUtils.
            PaintingUtils.DrawListboxItem(updateListBox, e);
        }

        private void updateListBox_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            PaintingUtils.MeasureListboxItem(updateListBox, e);
        }

        private void UpdateForm_Shown(object sender, EventArgs e)
        {
            // The server refresh starts only after the window is visible, so the busy animation
            // set by updateGuiForServerRefreshStart is seen.
            ThreadPoolInvoker.Queue(this.refreshUpdates);
        }

        private void refreshUpdates()
        {
            // This method runs on a pool thread, so control changes are routed through GuiAction
            // while the server call stays on the worker.
            GuiAction.Do(() =>
            {
                updateGuiForServerRefreshStart();
            });

            try
            {
                packageManager.RefreshUpdatesFromServer();
            }
            catch (Exception ex)
            {
                // Only the failure path calls the finish handler here. On success the busy state
                // is cleared when refreshUI runs next.
                GuiAction.Do(() => { updateGuiForServerRefreshFinish(ex); });
            }
        }

        private void updateGuiForServerRefreshFinish(Exception ex)
        {
            // The error panel shows only when an exception is passed in, and refreshUI passes
            // null, so a later rebuild hides it again.
            refreshErrorPanel.Visible = ex != null;
            busyAnimation.Hide();
            // The no-updates panel is shown here whenever the list is empty, and is hidden only
            // when a new refresh starts.
            if (updateListBox.Items.Count == 0)
                noUpdatesPanel.Show();
            if (ex != null)
            {
                refreshErrorPanel.BringToFront();
                refreshErrorPanel.Show();
                refreshUpdatesFromServerButton.Show();
                // The user sees a fixed message while the exception itself goes to
                // Devel.CriticalWriteException.
                refreshErrorDetailsLabel.Text = "The update server can not be contacted at this time.";

                Devel.CriticalWriteException(ex);
            }
        }

        private void updateGuiForServerRefreshStart()
        {
            refreshUpdatesFromServerButton.Hide();
            // The list is emptied and the download button disabled so that nothing from the
            // previous list can be acted on during the refresh.
            downloadAndInstallButton.Enabled = false;
            updateListBox.Items.Clear();
            refreshErrorPanel.Hide();
            noUpdatesPanel.Hide();
            busyAnimation.Show();
        }

        private void refreshActivationGUI()
        {
            var maintenance_expiry_date = packageManager.MaintenanceUntil;
            // Expired means the current UTC time has reached MaintenanceUntil. With no licence
            // manager the renewal panel stays hidden, because renewal needs one.
            var force_update = DateTime.UtcNow >= maintenance_expiry_date && licenseManager != null;

            if (force_update)
            {
                maintenanceExpiredTitle.Text = string.Format("Your subscription period expired on {0}.",
                    maintenance_expiry_date.ToShortDateString());
            }

            renewMaintenancePanel.Visible = force_update;
        }

        private void attemptToRefreshLicenseFromServer()
        {
            string message;

            // ExecuteAndBlock runs the steps in order with cancelling disabled: read the saved
            // licence, fetch the server copy, reject an unchanged copy, load it, then save it.
            var result = ProgressDialog.ExecuteAndBlock(
                (display) =>
                {
                    byte[] cached_server_license_data = null;
                    if (licenseManager.GetSavedLicenseBinary(out cached_server_license_data, out message) == false)
                    {
                        return new ProgressActionResult(ProgressActionResultType.Failure, "License Renewal Failed", message);
                    }

                    byte[] new_license_data = null;
                    if (licenseManager.GetLicenseBinaryFromServer(out new_license_data, out message) == false)
                    {
                        return new ProgressActionResult(ProgressActionResultType.Failure, "License Renewal Failed", message);
                    }

                    // When IsArrayEquals reports the server bytes matching the saved ones, renewal
                    // stops, since reloading would change nothing.
                    if (cached_server_license_data.IsArrayEquals(new_license_data))
                    {
                        return new ProgressActionResult(ProgressActionResultType.Failure, "License Renewal Failed", 
                            "Your maintenance details have not been updated since your last activation. If you have extended your maintenance and are seeing this message, please contact Obnotix to have your details updated.");
                    }
                    display.SetMessageText("Verifying your license");
                    if (licenseManager.AttemptToLoadLicense(new_license_data, out message))
                    {
                        display.SetMessageText("Saving your license to the disk");
                        if (licenseManager.SaveSuccessfulLicenseKey(new_license_data, out message))
                        {
                            return new ProgressActionResult(ProgressActionResultType.Success, "License Renewal Success", "Your license has been successfully updated.");
                        }
                    }
                    var error_message = message;
                    // After a failed load or save, the previously saved licence bytes are loaded
                    // again. The error message from the failed step is kept in error_message
                    // because this call overwrites message.
                    licenseManager.AttemptToLoadLicense(cached_server_license_data, out message);
                    return new ProgressActionResult(ProgressActionResultType.Failure, "License Renewal Failed", error_message);
                }, this, "Updating your license from license server", "License Update",
            allow_cancel: false);
            // After a successful renewal the maintenance panel is re-evaluated and the server list
            // is fetched again under the new licence.
            if (result.IsSuccess)
            {
                refreshUI();
                ThreadPoolInvoker.Queue(refreshUpdates);
            }
        }

        private void renewMaintenanceButton_Click(object sender, EventArgs e)
        {
            attemptToRefreshLicenseFromServer();
        }

    }
}
