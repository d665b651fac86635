/*
 * Builds a machine identity as the uppercase hex MD5 of the system drive's volume serial number
 * followed by a fixed text suffix, and checks a supplied hash against it. The machine name is
 * exposed separately and is not part of the hash.
 */
using System;
using System.IO;
using System.Management;
using System.Text;
using Google.GData.Client;

namespace Obnotix.Account
{
    /// <summary>
    /// Generates a machine identity hash that can be validated by the subscription service
    /// </summary>
    public class MachineIdentityProvider : IMachineIdentityProvider
    {
        /// <summary>
        /// The suffix is public and mutable, so changing it changes every identity computed
        /// afterwards and stored hashes then fail verification.
        /// </summary>
        public static string TEXT_COMPONENT = "System.Windows.Controls.TextBlock";

        public string GetMachineName()
        {
            return Environment.MachineName;
        }

        public string GetMachineIdentity()
        {
            // ++ Hostname is not currently used as part of the machine identity
            return calculateMD5Hash(getSystemIdentifier() + TEXT_COMPONENT);
        }

        public void VerifyMachineIdentity(string hashToVerify)
        {
            // The comparison is exact and case-sensitive against the uppercase hex produced below.
            if (hashToVerify != GetMachineIdentity())
            {
                throw new AuthenticationException("Your authenticated credentials are not valid for this machine. Please contact support@softwarevendor.example for more information.");
            }
        }

        private static string getSystemIdentifier()
        {
            // The drive letter is the root of the system folder with backslashes removed. For
            // example, C:\ becomes C:, the form used as the win32_logicaldisk device id.
            var mount = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)).Replace("\\", "");
            var volume = new ManagementObject("win32_logicaldisk.deviceid=\"" + mount + "\"");
            volume.Get();
            return volume["VolumeSerialNumber"].ToString();
        }

        private static string calculateMD5Hash(string input)
        {
            // ASCII encoding turns any character outside ASCII into '?' before hashing.
            return calculateMD5Hash(Encoding.ASCII.GetBytes(input));
        }

        private static string calculateMD5Hash(byte[] input)
        {
            var data = System.Security.Cryptography.MD5.Create().ComputeHash(input);
            var buffer = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // "X2" gives two uppercase hex digits per byte, so the 16-byte MD5 becomes 32
                // characters.
                buffer.Append(data[i].ToString("X2"));
            }
            return buffer.ToString();
        }
    }
}
