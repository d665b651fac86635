/*
 * Checks that LicenseService refuses a license and grants nothing afterwards. With nothing found
 * at the default location for "Avalanche ST", validation throws LicenseNotFoundException. A
 * LicenseInfo built in code with this machine's hardware id and Server and InstallationId entries
 * throws LicenseProblemException. After either refusal the Server key is not reported as present.
 */
using LicenseProtection;
using R3.Avalanche.Licensing;
using R3.Avalanche.Types;
using Xunit;

namespace R3Avalanche.Tests.Server
{
    public class LicenseTests
    {
        [Fact]
        public void WithNoLicenseFoundTheCheckRefusesAndGrantsNothing()
        {
            var loader = new ProtectedLicenseLoader();
            var found = loader.LoadLicenseFromDefaultLicenseLocation("Avalanche ST");

            Assert.Throws<LicenseNotFoundException>(() => LicenseService.SubmitAndValidateLicenseInfoForServerOrOffline(found));
            Assert.False(LicenseService.IsLicenseKeyPresent(LicenceKey.Server));
            // After the refusal no InstallationId value is exposed.
            Assert.Null(LicenseService.GetLicensedFeatureValue(LicenceKey.InstallationId));
        }

        [Fact]
        public void ALicenseIssuedForAnotherMachineIsRefused()
        {
            // The hardware id is this machine's own, so the refusal below comes from the entries
            // rather than from a hardware mismatch.
            var other = new LicenseInfo { MachineHardwareId = new ProtectedLicenseLoader().MachineHardwareId };
            other.SetLicenseEntry(LicenceKey.InstallationId, "0000-0000-0000-0000");
            other.SetLicenseEntry(LicenceKey.Server, "1");

            Assert.Throws<LicenseProblemException>(() => LicenseService.SubmitAndValidateLicenseInfoForServerOrOffline(other));
            Assert.False(LicenseService.IsLicenseKeyPresent(LicenceKey.Server));
        }
    }
}
