using System;
using System.Diagnostics.CodeAnalysis;

namespace R3.Avalanche.Licensing
{
    /// <summary>
    /// An object that is able to load an Avalanche Server Type license,
    /// from either a file or from a binary buffer, and verify the license's validity. It also
    /// exposes a number of properties that can be useful when submitting and validating license requests.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Strange but (apparently) unavoidable")]
    public interface ILicenseLoader
    {
        /// <summary>
        /// If the loader has been (successfully) loaded from a file, this returns the file path, for use as a reference.
        /// </summary>
        string LoadedLicenseFile { get; }

        /// <summary>
        /// Returns the hardware identifier (S-10-5-21 --* SID) for this machine.
        /// </summary>
        string MachineHardwareId { get; }

        /// <summary>
        /// Loads the license from the specified file
        /// </summary>
        LicenseInfo LoadLicenseFromFile(string fileName);

        /// <summary>
        /// Loads the license from the default license location of the named application
        /// </summary>
        LicenseInfo LoadLicenseFromDefaultLicenseLocation(string applicationName);

        /// <summary>
        /// Loads the license from a binary buffer
        /// </summary>
        LicenseInfo LoadLicenseFromBinary(byte[] licenseAsBinaryData);
    }
}
