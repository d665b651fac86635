/*
 * Checks that the package manager built by ClientStart lists every package on an update server and
 * refuses to download one released after the maintenance date. Two packages are built from one
 * content folder, an early release and one far in the future, and UpdateServerStandIn serves them
 * from the packages folder. ProductDetails.ApplicationName is global state, so the test saves it
 * first and restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using R3.Avalanche;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.UpdateSystem;
using UpdateServer;
using Xunit;

namespace R3Avalanche.Tests.Client
{
    public class UpdateWindowTests
    {
        [Fact]
        public void TheUpdateWindowListsTheServersPackagesAndRefusesOneReleasedAfterTheMaintenanceDate()
        {
            // A GUID-named root keeps runs apart: content holds the installer packed into each
            // package, and packages holds the built package files.
            var root = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid());
            var content = Path.Combine(root, "content");
            var packages = Path.Combine(root, "packages");
            Directory.CreateDirectory(content);
            Directory.CreateDirectory(packages);
            // Saved so the finally block can put back the global name that the test changes.
            var product = ProductDetails.ApplicationName;
            try
            {
                // The product as the client's start names it.
                ProductDetails.ApplicationName = AvalancheConstants.DEFAULT_CLOUD_AVALANCHE_APP;
                File.WriteAllText(Path.Combine(content, "setup.exe"), "setup");
                // Both packages name only the product that was just set as the application name.
                var products = new List<string> { AvalancheConstants.DEFAULT_CLOUD_AVALANCHE_APP };
                // The two packages differ in ID, version, release date and feature name; the test
                // expects the late one's release date to lie past the client's maintenance date.
                UpdatePackager.PackageUpdate(Path.Combine(packages, "early" + UpdatePackager.PACKAGE_FILE_EXTENSION),
                    new UpdatePackageDetails("patch-early", "Patch", "Early patch", new Version(1, 0, 1), "setup.exe", products, "Fixes", new DateTime(2018, 1, 10), "Feature-A"), content);
                UpdatePackager.PackageUpdate(Path.Combine(packages, "late" + UpdatePackager.PACKAGE_FILE_EXTENSION),
                    new UpdatePackageDetails("patch-late", "Patch", "Late patch", new Version(1, 0, 2), "setup.exe", products, "Fixes", new DateTime(2030, 1, 10), "Feature-B"), content);

                using (var server = new UpdateServerStandIn(packages))
                {
                    server.Start();
                    var manager = ClientStart.CreatePackageManager(root, server.BaseUrl);
                    manager.RefreshUpdatesFromServer();

                    // Both packages are listed even though one cannot be downloaded; the IDs are
                    // sorted because the server's order is not asserted.
                    Assert.Equal(new[] { "patch-early", "patch-late" }, manager.AvailablePackages.Select(p => p.Info.PackageID).OrderBy(id => id));
                    var refusal = Assert.Throws<ArgumentException>(() => manager.DownloadPackage("patch-late"));
                    Assert.Contains("maintenance period", refusal.Message);
                }
            }
            finally
            {
                ProductDetails.ApplicationName = product;
                // IOException is swallowed, so a file that is still locked during cleanup does not
                // hide the test's own result.
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }
    }
}
