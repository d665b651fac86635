/*
 * Package updater surface that lists available packages, raises OnPackageListChanged, and exposes
 * the download path, server address and maintenance end time. It installs packages by id or from a
 * local file, refreshes from the server, downloads a package into TransferDetails, and accepts
 * registered feature providers.
 */
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.Updates
{
    public interface IPackageManager
    {
        event PackageListChangedEventHandler OnPackageListChanged;

        List<MonitoredPackageDetails> AvailablePackages { get; }

        string PackageDownloadPath { get; }

        Dictionary<string, string> AdditionalInfo { get; }

        string ServerUpdateAddress { get; }

        System.DateTime MaintenanceUntil { get; }

        void RegisterFeatureProvider(ISystemFeatureProvider featureProvider);

        void InstallPackage(string packageID);

        void InstallLocalPackage(string localPackageFile);

        void RefreshUpdatesFromServer();

        TransferDetails DownloadPackage(string packageID);
    }
}
