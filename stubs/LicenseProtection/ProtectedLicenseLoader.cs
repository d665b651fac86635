// Stand-in for the licence protection library behind ILicenseLoader, which can't be had. It reads
// no licence format and makes no key: every load finds no licence and returns a LicenseInfo with
// no entries, which LicenseService refuses. Only the machine's hardware id is worked out.
using System;
using System.Security.Cryptography;
using System.Text;
using R3.Avalanche.Licensing;

namespace LicenseProtection
{
    public class ProtectedLicenseLoader : ILicenseLoader
    {
        /// <summary>
        /// Stays null: no licence file is ever loaded.
        /// </summary>
        public string LoadedLicenseFile { get; private set; }

        /// <summary>
        /// "XXXX-XXXX" from a hash of the machine name.
        /// </summary>
        public string MachineHardwareId
        {
            get
            {
                using (var md5 = MD5.Create())
                {
                    var hex = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "");
                    return hex.Substring(0, 4) + "-" + hex.Substring(4, 4);
                }
            }
        }

        public LicenseInfo LoadLicenseFromFile(string fileName)
        {
            return noLicense();
        }

        public LicenseInfo LoadLicenseFromDefaultLicenseLocation(string applicationName)
        {
            return noLicense();
        }

        public LicenseInfo LoadLicenseFromBinary(byte[] licenseAsBinaryData)
        {
            return noLicense();
        }

        private LicenseInfo noLicense()
        {
            return new LicenseInfo { MachineHardwareId = MachineHardwareId };
        }
    }
}
