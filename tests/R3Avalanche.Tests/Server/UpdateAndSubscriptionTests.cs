/*
 * UpdatePackagerTests makes a content folder with a payload and a setup program compiled at run
 * time. It packs them with UpdatePackager, reads the details back, runs the package, and waits for
 * the setup to copy the payload into a marker file. A file that is not a package makes detail
 * extraction throw. SubscriptionGracePeriodTests drives SubscriptionGracePeriodRules over a fresh
 * cache folder per test. There is no access without a sign-in and unlimited access while paid.
 * After a recent expiry, ten counted uses survive recreating the rules, and long after expiry
 * three uses are allowed.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.CSharp;
using Obnotix.Account;
using R3.Avalanche.Account;
using R3.UpdateSystem;
using Xunit;

namespace R3Avalanche.Tests.Server
{
    public class UpdatePackagerTests
    {
        [Fact]
        public void PackageIsMadeThenUnpackedAndItsSetupRuns()
        {
            // Unique root per run. The marker lies in root, outside the packed content folder.
            var root = Path.Combine(Path.GetTempPath(), "avupdate-" + Guid.NewGuid());
            var content = Path.Combine(root, "content");
            Directory.CreateDirectory(content);
            var marker = Path.Combine(root, "setup-ran.txt");
            try
            {
                // The setup reads the payload that was packed beside it and writes it to the marker.
                File.WriteAllText(Path.Combine(content, "payload.txt"), "payload 1.2");
                // The setup finds payload.txt next to its own assembly, so the marker text proves
                // the payload was unpacked beside setup.exe. The marker path is inserted as a
                // verbatim string literal.
                var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(
                    new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(content, "setup.exe") },
                    "class Setup { static void Main() { var dir = System.IO.Path.GetDirectoryName(typeof(Setup).Assembly.Location);" +
                    " System.IO.File.WriteAllText(@\"" + marker + "\", System.IO.File.ReadAllText(System.IO.Path.Combine(dir, \"payload.txt\"))); } }");
                // Stops here if compiling the setup failed.
                Assert.False(compiled.Errors.HasErrors);

                // setup.exe is the program the package runs, and the package lists two product
                // ids.
                var details = new UpdatePackageDetails("pkg-7", "Patch", "Avalanche Patch", new Version(1, 2, 3), "setup.exe",
                    new List<string> { "Avalanche ST", "Avalanche TTX" }, "Fixes", new DateTime(2018, 3, 1), "Feature-X");
                // The file gets UpdatePackager's own extension.
                var packageFile = Path.Combine(root, "patch" + UpdatePackager.PACKAGE_FILE_EXTENSION);
                UpdatePackager.PackageUpdate(packageFile, details, content);

                // The details are read back from the package without running it.
                var read = UpdatePackager.ExtractUpdatePackageDetails(packageFile);
                Assert.Equal("pkg-7", read.PackageID);
                Assert.Equal(new Version(1, 2, 3), read.Version);
                // Both product ids come back in the order given.
                Assert.Equal(new[] { "Avalanche ST", "Avalanche TTX" }, read.ProductID);
                Assert.Equal(new DateTime(2018, 3, 1), read.ReleaseDate);

                UpdatePackager.ExecuteUpdatePackage(packageFile);
                // The setup may still be running when ExecuteUpdatePackage returns, so the marker
                // is polled for up to about 10 seconds.
                for (int i = 0; i < 100 && !File.Exists(marker); i++) Thread.Sleep(100);
                Assert.Equal("payload 1.2", File.ReadAllText(marker));
            }
            finally
            {
                // An IOException while deleting is ignored, so cleanup cannot hide the test's
                // outcome.
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void AFileThatIsNoPackageIsRefused()
        {
            // GetTempFileName creates an empty file, which is then filled with text that is not a
            // zip archive.
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "not a zip");
                // ThrowsAny accepts Exception or any derived type.
                Assert.ThrowsAny<Exception>(() => UpdatePackager.ExtractUpdatePackageDetails(file));
            }
            finally { File.Delete(file); }
        }
    }

    public class SubscriptionGracePeriodTests
    {
        /// <summary>
        /// The reason and warning outputs are discarded; only the grant and the remaining count are
        /// used.
        /// </summary>
        private static bool requestAccess(SubscriptionGracePeriodRules rules, out int remainingUses)
        {
            string reasonWhyNot, accessWarning;
            return rules.RequestOfflineSoftwareAccess(out reasonWhyNot, out accessWarning, out remainingUses);
        }

        private static string newCacheFolder()
        {
            return Path.Combine(Path.GetTempPath(), "subcache-" + Guid.NewGuid());
        }

        [Fact]
        public void WithoutSignInNoOfflineUseIsGranted()
        {
            // An empty cache holds no account details, so access is refused.
            var rules = new SubscriptionGracePeriodRules(new SubscriptionLocalStorage(newCacheFolder()));
            int remaining;
            Assert.False(requestAccess(rules, out remaining));
        }

        [Fact]
        public void WithinThePaidPeriodOfflineUseIsUnlimited()
        {
            var rules = new SubscriptionGracePeriodRules(new SubscriptionLocalStorage(newCacheFolder()));
            // While the subscription is paid, every request is granted and reports int.MaxValue,
            // meaning nothing is counted.
            rules.NotifySuccessfulSubscriptionAccess(new SubscriptionAccountDetails { DisplayName = "a", ExpiresAt = DateTime.UtcNow.AddDays(30) });
            int remaining;
            for (int i = 0; i < 20; i++)
            {
                Assert.True(requestAccess(rules, out remaining));
                Assert.Equal(int.MaxValue, remaining);
            }
        }

        [Fact]
        public void AfterExpiryTenUsesInTheGracePeriodAreCountedAcrossRestarts()
        {
            var folder = newCacheFolder();
            var storage = new SubscriptionLocalStorage(folder);
            // The expiry, five days ago, is written straight into the cache without a sign-in.
            storage.LastKnownAccountDetails = new SubscriptionAccountDetails { DisplayName = "a", ExpiresAt = DateTime.UtcNow.AddDays(-5) };
            var rules = new SubscriptionGracePeriodRules(storage);
            int remaining;
            for (int use = 1; use <= 4; use++)
            {
                Assert.True(requestAccess(rules, out remaining));
                // Uses 1 to 4 leave 9, 8, 7 and 6 remaining.
                Assert.Equal(10 - use, remaining);
            }

            // A restart reads the counters back from the encrypted cache file.
            var restarted = new SubscriptionGracePeriodRules(new SubscriptionLocalStorage(folder));
            // The count carries on from the cache: use 5 leaves 5 and use 10 leaves 0, and the
            // 11th request is refused.
            for (int use = 5; use <= 10; use++)
            {
                Assert.True(requestAccess(restarted, out remaining));
                Assert.Equal(10 - use, remaining);
            }
            Assert.False(requestAccess(restarted, out remaining));

            // Signing in again resets the counters.
            restarted.NotifySuccessfulSubscriptionAccess(new SubscriptionAccountDetails { DisplayName = "a", ExpiresAt = DateTime.UtcNow.AddDays(-5) });
            // Notifying with details that are still expired restarts the count, so the next
            // request leaves 9.
            Assert.True(requestAccess(restarted, out remaining));
            Assert.Equal(9, remaining);
        }

        [Fact]
        public void LongAfterExpiryOnlyThreeUsesAreGranted()
        {
            var storage = new SubscriptionLocalStorage(newCacheFolder());
            // Expired 40 days ago.
            storage.LastKnownAccountDetails = new SubscriptionAccountDetails { DisplayName = "a", ExpiresAt = DateTime.UtcNow.AddDays(-40) };
            var rules = new SubscriptionGracePeriodRules(storage);
            int remaining;
            for (int use = 1; use <= 3; use++)
            {
                Assert.True(requestAccess(rules, out remaining));
                // The three uses leave 2, 1 and 0, and the fourth is refused.
                Assert.Equal(3 - use, remaining);
            }
            Assert.False(requestAccess(rules, out remaining));
        }
    }
}
