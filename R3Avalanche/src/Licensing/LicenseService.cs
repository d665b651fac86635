/*
 * Holds the process-wide license in the static _licenseInfo and decides whether a license may
 * replace it. Server or offline licenses go through checkLicense, which builds a machine id from a
 * per-executable key kept in a hidden folder under common application data. If that check throws,
 * it retries with an older id built from the drive's volume serial number and a registry GUID.
 * performLicenseCheck then tests, in order: emptiness, installation id, product edition, release
 * type, maintenance date and expiry. Standalone and subscription licenses skip these checks; the
 * standalone path only swaps the dictionary and raises OnLicenseInformationChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Microsoft.Win32;

using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Licensing {
    public sealed class LicenseService {
        /// <summary>
        /// Starts as a fresh LicenseInfo rather than null. The server and subscription paths
        /// replace the whole instance, while the standalone path and
        /// RememberLicenseKeyFromLatestLicenseLoad modify whichever instance is current.
        /// </summary>
        private static LicenseInfo _licenseInfo = new LicenseInfo();

        /// <summary>
        /// Raised only by SubmitAndValidateLicenseInfoForStandalone; the server and subscription
        /// submit methods change the license without firing it.
        /// </summary>
        public static event Action OnLicenseInformationChanged;

        /// <summary>
        /// Loading a dump thick client license.
        /// </summary>
        public static void SubmitAndValidateLicenseInfoForStandalone(Dictionary<String, String> licenceDictionary) {
            Devel.LogInfo("Preparing to load client license...");
            // Copying the dictionary keeps later changes to the caller's dictionary out of the
            // stored license. Only the dictionary of the current instance is replaced, and nothing
            // is validated here.
            _licenseInfo.LicenseDictionary = new Dictionary<String, String>(licenceDictionary);
            // When a GUI invoker exists and the caller is off its thread, handlers are queued
            // through DoWithoutBlocking, so this method can return and log completion before any
            // handler has run. Otherwise handlers run synchronously on this thread.
            if (GuiAction.Invoker != null && GuiAction.Invoker.InvokeRequired) {
                GuiAction.DoWithoutBlocking(fireOnLicenseInformationChanged);
            } else {
                fireOnLicenseInformationChanged();
            }
            Devel.LogInfo("Client license loaded.");
        }

        public static void SubmitAndValidateLicenseInfoForServerOrOffline(LicenseInfo licenseInfo) {
            Devel.LogInfo("Preparing to load core license...");

            if (licenseInfo.LicenseDictionary == null) {
                Devel.LogWarning("The loaded license has no license dictionary");
                throw new LicenseProblemException("The loaded license has no license dictionary");
            }
            Devel.LogInfo("Checking the license...");
            // checkLicense throws on any failed check, so the assignment below runs only for a
            // passing license and a failed load leaves the previous license in place.
            checkLicense(licenseInfo);

            _licenseInfo = licenseInfo;

            Devel.LogInfo("Core license loaded with the following contents: {0}", _licenseInfo);
        }

        /// <summary>
        /// This single method needs to be accessed to protect Avalanche
        /// for use on a subscription.
        /// </summary>
        public static void SubmitAndValidateDefaultLicenseInfoForSubscription(LicenseInfo licenseInfo) {
            Devel.LogInfo("Preparing to load default subscription license...");

            // This null guard is the only check on this path: no machine, product, release-type or
            // date validation runs before the license is stored.
            if (licenseInfo.LicenseDictionary == null) {
                Devel.LogWarning("The loaded license has no license dictionary");
                throw new LicenseProblemException("The loaded license has no license dictionary");
            }
            _licenseInfo = licenseInfo;

            Devel.LogInfo("Core license loaded with the following contents: {0}", _licenseInfo);

        }

        public static void RememberLicenseKeyFromLatestLicenseLoad(string licenseID) {
            // Writes into whatever instance is current when called. If a server load replaces
            // _licenseInfo afterwards, this entry is lost with the old instance.
            _licenseInfo.SetLicenseEntry(LicenceKey.LicenseKey, licenseID);
        }

        public static LicenseInfo LicenseInfo {
            get {
                return _licenseInfo;
            }
        }

        public static bool IsLicenseKeyPresent(LicenceKey licenceKey) {
            return _licenseInfo != null && _licenseInfo.ContainsLicenseEntry(licenceKey);
        }

        public static String GetLicensedFeatureValue(LicenceKey licenceKey) {
            if (_licenseInfo == null) {
                return null;
            } else {
                return _licenseInfo.GetLicenseEntry(licenceKey);
            }
        }

        /// <summary>
        /// Tries the current machine-id scheme first. Any exception from it triggers one retry with
        /// the pre-version-4 id, and the license passes if either attempt passes.
        /// </summary>
        private static void checkLicense(LicenseInfo licenseInfo) {
            Devel.LogInfo("Loading license...");
            Exception licenseExceptionToReport = null;
            try {
                var hwid = GetHardwareId(licenseInfo.MachineHardwareId);
                Devel.LogInfo("Checking license...");
                performLicenseCheck(licenseInfo, hwid);
            } catch (Exception exception) {
                Devel.LogError(exception, "An error occurred loading the license");
                licenseExceptionToReport = exception;
            }
            if (licenseExceptionToReport != null) {
                try {
                    var hwid = PreVersion4_GetHardwareId(licenseInfo.MachineHardwareId);
                    performLicenseCheck(licenseInfo, hwid);
                } catch (LicenseProblemException) {
                    throw licenseExceptionToReport;
                } catch (LicenseNotFoundException) {
                    throw licenseExceptionToReport;
                } catch (Exception internalFixException) {
                    throw new LicenseProblemException("The license is not valid for this product or machine", internalFixException);
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure throws. Only an empty license raises
        /// LicenseNotFoundException; every other failure raises LicenseProblemException. Each
        /// failure is also logged and, where a debug call is present, written to the debug file.
        /// </summary>
        private static void performLicenseCheck(LicenseInfo licenseInfo, String hardwareId) {
            if (!licenseInfo.HasLicenseEntries) {
                Devel.LogError("License is not valid as it is empty.");
                showMessageIfDebuggingLicense("License is not valid as it is empty.");
                throw new LicenseNotFoundException("License provided is not complete.");
            }

            if (!licenseInfo.ContainsLicenseEntry(LicenceKey.InstallationId)) {
                Devel.LogError("Installation Id key is missing from license file.");
                showMessageIfDebuggingLicense("Installation Id key is missing from license file.");
                throw new LicenseProblemException("The license found is not valid for this machine.");
            }
            String installationId = licenseInfo.GetLicenseEntry(LicenceKey.InstallationId);
            // Exact, case-sensitive comparison. The expected value has the form "<protection
            // id>-XXXX-XXXX", as built by GetHardwareId or PreVersion4_GetHardwareId.
            if (installationId != hardwareId) {
                String message = string.Format("The license is for machine {0} but this machine is {1}", installationId, hardwareId);
                Devel.LogError(message);
                showMessageIfDebuggingLicense(message);
                throw new LicenseProblemException("The license found is not valid for this machine.");
            }
            if (!isLicenseValidForThisBinary(licenseInfo)) {
                Devel.LogError("License is not valid for this binary");
                showMessageIfDebuggingLicense("License is not valid for this binary");
                throw new LicenseProblemException("The license found is not valid for this product.");
            }

            // String.Split always yields at least one element, so this passes whenever a
            // ReleaseType entry exists, even an empty one.
            if (!doesLicenseContainReleaseType(licenseInfo)) {
                Devel.LogError("License is missing details of the type of release it supports");
                showMessageIfDebuggingLicense("License is missing details of the type of release it supports");
                throw new LicenseProblemException("Your license must be reactivated to support this software version.");
            }
            if (!isLicenseValidForThisReleaseType(licenseInfo)) {
                Devel.LogError("License is not valid for this type of release");
                showMessageIfDebuggingLicense("License is not valid for this type of release");
                throw new LicenseProblemException("The license found is not valid for this type of release.");
            }

            DateTime? maintenanceDate;
            // A missing or unparseable MaintenanceUntil leaves maintenanceDate null and gives the
            // generic update message. A date that parses but is earlier than the release date
            // gives the message that quotes it.
            if (!isMaintenanceDateValid(licenseInfo, out maintenanceDate)) {
                if (maintenanceDate.HasValue) {
                    string reEnterLicenseRequiredMessage = String.Format("Your maintenance period expired on {0:d}. Please contact Obnotix to update your license.", maintenanceDate.Value);
                    Devel.LogError(reEnterLicenseRequiredMessage);
                    throw new LicenseProblemException(reEnterLicenseRequiredMessage);
                } else {
                    Devel.LogError("Your license needs to be updated by Obnotix for use with this version of Avalanche.");
                    throw new LicenseProblemException("Your license needs to be updated by Obnotix for use with this version of Avalanche.");
                }
            }

            // Expiry is tested last, so a maintenance failure is reported before an expired
            // license.
            if (licenseInfo.IsLicenseExpired) {
                string licenseExpiredMessage = String.Format("Your license expired on {0:d}. Please contact Obnotix to extend your license.", licenseInfo.ExpirationDate);
                Devel.LogError(licenseExpiredMessage);
                throw new LicenseProblemException(licenseExpiredMessage);
            }

            Devel.LogInfo("License check completed and passed");
        }

        private static void fireOnLicenseInformationChanged() {
            // Raising an event that has no subscribers would throw, hence the null check.
            if (OnLicenseInformationChanged != null) {
                OnLicenseInformationChanged();
            }
        }

        /// <summary>
        /// Returns true only when MaintenanceUntil exists, parses with the invariant culture, and
        /// is on or after ReleaseConstants.RELEASE_DATE. Parse errors are swallowed and give false,
        /// with parsedMaintenanceUntil still null.
        /// </summary>
        private static bool isMaintenanceDateValid(LicenseInfo licenseInfo, out DateTime? parsedMaintenanceUntil) {
            parsedMaintenanceUntil = null;

            try {
                if (licenseInfo.ContainsLicenseEntry(LicenceKey.MaintenanceUntil)) {
                    var maintenanceUntilAsString = licenseInfo.GetLicenseEntry(LicenceKey.MaintenanceUntil);
                    parsedMaintenanceUntil = DateTime.Parse(maintenanceUntilAsString, CultureInfo.InvariantCulture);
                    if (parsedMaintenanceUntil >= ReleaseConstants.RELEASE_DATE) {
                        return true;
                    }
                    showMessageIfDebuggingLicense("Error: Outdated maintenance date is detected.");
                }
            } catch (Exception exception) {
                showMessageIfDebuggingLicense("Error when checking maintenance date. " + exception);
            }
            return false;
        }

        /// <summary>
        /// Diagnostics are appended, one CRLF-terminated line per message, only when a fixed debug
        /// file already exists at the root of drive C. Otherwise the call does nothing.
        /// </summary>
        private static void showMessageIfDebuggingLicense(String message) {
            if(File.Exists(@"C:\debuglicense.txt")) {
                File.AppendAllText(@"C:\debuglicense.txt", message + "\r\n");
            }
        }

        private static bool doesLicenseContainReleaseType(LicenseInfo licenseInfo) {
            return ((licenseInfo.ContainsLicenseEntry(LicenceKey.ReleaseType)) && (licenseInfo.GetLicenseEntry(LicenceKey.ReleaseType).Split('+').ToList().Count > 0));
        }

        private static bool isLicenseValidForThisReleaseType(LicenseInfo licenseInfo) {

            // The ReleaseType entry is a '+'-separated list. For "A+B", the check passes only if
            // RELEASE_TYPE.ToString() equals "A" or "B" exactly, case-sensitive with no trimming.
            if (!licenseInfo.GetLicenseEntry(LicenceKey.ReleaseType).Split('+').ToList().Contains(ReleaseConstants.RELEASE_TYPE.ToString())) {
                showMessageIfDebuggingLicense(String.Format("Release Type ({0}) is not supported by licensed release types: '{1}'", ReleaseConstants.RELEASE_TYPE, licenseInfo.GetLicenseEntry(LicenceKey.ReleaseType)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// First requires ProductType to equal ProductDetails.ApplicationName and at least one
        /// exercise kind to be licensed. It then picks the rule for the running edition: client
        /// editions need a Client or Standalone entry, server editions need Server, and TTX or
        /// TeamReady editions also need tabletop without functional. Any product type not listed,
        /// including the "App" variants, falls through to false.
        /// </summary>
        private static bool isLicenseValidForThisBinary(LicenseInfo licenseInfo) {
            if (!licenseInfo.ContainsLicenseEntry(LicenceKey.ProductType)) {
                showMessageIfDebuggingLicense("Product Type is not specified in license");
                return false;
            }
            if (licenseInfo.GetLicenseEntry(LicenceKey.ProductType) != ProductDetails.ApplicationName) {
                showMessageIfDebuggingLicense(String.Format("Product Type is not equal to ApplicationName: '{0}' != '{1}'", licenseInfo.GetLicenseEntry(LicenceKey.ProductType), ProductDetails.ApplicationName));
                return false;
            }

            var hasTabletopExercises = licenseInfo.ContainsLicenseEntry(LicenceKey.TabletopExercises);
            var hasFunctionalExercises = licenseInfo.ContainsLicenseEntry(LicenceKey.FunctionalExercises);
            var hasServer = licenseInfo.ContainsLicenseEntry(LicenceKey.Server);
            var hasStandalone = licenseInfo.ContainsLicenseEntry(LicenceKey.Standalone);
            var hasClient = licenseInfo.ContainsLicenseEntry(LicenceKey.Client);

            // This rejection writes no debug message, unlike the other failures in this method.
            if (!hasFunctionalExercises && !hasTabletopExercises) {
                return false;
            }

            var hasClientCapability = hasClient || hasStandalone;

            var currentProductType = ProductUtils.CurrentProductType;
            if (String.IsNullOrEmpty(currentProductType)) {
                showMessageIfDebuggingLicense("Can't predict product type.");
                return false;
            }
            switch (currentProductType) {
                case "Avalanche ST":
                    if (hasClientCapability) return true;
                    showMessageIfDebuggingLicense("Client is not usable");
                    break;
                case "Avalanche TTX":
                    // Example: a license with Client, TabletopExercises and FunctionalExercises is
                    // rejected here, because functional exercises are licensed.
                    if (hasClientCapability && hasTabletopExercises && !hasFunctionalExercises) return true;
                    showMessageIfDebuggingLicense("(Client is not usable) or (tabletop is not licensed) or (functional is licensed)");
                    break;
                case "TeamReady":
                    if (hasClientCapability && hasTabletopExercises && !hasFunctionalExercises) return true;
                    showMessageIfDebuggingLicense("(Client is not usable) or (tabletop is not licensed) or (functional is licensed)");
                    break;
                case "Aerodrome-X":
                    if (hasClientCapability) return true;
                    showMessageIfDebuggingLicense("Client is not usable");
                    break;
                case "Avalanche ST Server":
                    if (hasServer) return true;
                    showMessageIfDebuggingLicense("(Server is not licensed)");
                    break;
                case "Avalanche TTX Server":
                    if (hasServer && hasTabletopExercises && !hasFunctionalExercises) return true;
                    showMessageIfDebuggingLicense("(Server is not licensed) or (tabletop is not licensed) or (functional is licensed)");
                    break;
                case "TeamReady Server":
                    if (hasServer && hasTabletopExercises && !hasFunctionalExercises) return true;
                    showMessageIfDebuggingLicense("(Server is not licensed) or (tabletop is not licensed) or (functional is licensed)");
                    break;
                case "Aerodrome-X Server":
                    if (hasServer) return true;
                    showMessageIfDebuggingLicense("(Server is not licensed)");
                    break;
            }
            return false;
        }

        public static String GetHardwareId(String protectionSystemHardwireId) {
            // Appends the current installation id. For a protection id "P" and an installation id
            // "0A1B-2C3D", the result is "P-0A1B-2C3D".
            return string.Format("{0}-{1}", protectionSystemHardwireId, installationId);
        }

        /// <summary>
        /// Recomputed on every read. With h1 = MD5 of the raw key and h2 = MD5(h1), the id is
        /// MD5(h1 + a fixed five-byte sequence + h2), written as uppercase hex. It stays stable
        /// only while the raw key does; when getMagicKeyRaw falls back to a random GUID, each read
        /// gives a new id that cannot match a license.
        /// </summary>
        private static string installationId {
            get {
                MD5 md5 = MD5.Create();

                var key = new List<byte>();
                byte[] magicKeyByte = md5.ComputeHash(Encoding.ASCII.GetBytes(getMagicKeyRaw()));

                key.AddRange(magicKeyByte);
                magicKeyByte = md5.ComputeHash(magicKeyByte);

                key.AddRange(new byte[] { 0xff, 0x00, 0x54, 0x32, 0x23 });
                key.AddRange(magicKeyByte);
                magicKeyByte = md5.ComputeHash(key.ToArray());

                string HexDec = BitConverter.ToString(magicKeyByte).Replace("-", "");
                string result = "";
                // Takes hex characters 0–3, then a dash, then characters 4–7. For example,
                // "0A1B2C3D…" becomes "0A1B-2C3D".
                for (int i = 0; i < 2; ++i)
                {
                    result += HexDec.Substring(i * 4, 4);
                    if (i != 1) result += "-";
                }

                return result;
            }
        }

		/// <summary>
		/// Builds the raw key from a GUID stored in load.dat plus the MD5 hex of the executable
		/// name. The file sits in a hidden per-executable folder, named by that hash, inside a
		/// fixed GUID-named folder under common application data. As a side effect, the working
		/// directory changes to the entry assembly's folder. Any exception returns a fresh random
		/// GUID instead.
		/// </summary>
		private static String getMagicKeyRaw()
		{
			try
			{
                Utilities.SetCurrentWorkingDirectoryToAssemblyEntryPoint();

                String executableName = AssemblyUtils.ExecutableName;
                if(executableName == null) {
                    throw new ArgumentException("Failed Operation.");
                }

                // The switch compares the lowercased name, so matching ignores case. Names that do
                // not match keep their original casing, and that casing changes the hash below.
                // Mapping each service to its server executable lets both share one key folder.
                switch(executableName.ToLower()) {
                case "avalanchestservice.exe": executableName = "AvalancheSTServer.exe"; break;
                case "avalanchettxservice.exe": executableName = "AvalancheTTXServer.exe"; break;
                case "aerodromexservice.exe" : executableName = "AerodromeXServer.exe"; break;
                case "teamreadyservice.exe" : executableName = "TeamReadyServer.exe"; break;
                }
				showMessageIfDebuggingLicense("Your product_id is " + executableName);

                MD5 md5 = MD5.Create();
                String productIdHash = BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(executableName))).Replace("-", "");

                String magicKey = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\{15461A7B-850B-4ADE-831E-DF1F80CA4E25}\\" + productIdHash;

                DirectoryInfo directoryHiddenForKey = new DirectoryInfo(magicKey);
                if (!directoryHiddenForKey.Exists) {
                    directoryHiddenForKey.Create();
                }
                // Assigning Attributes on every call replaces any other attributes on the folder
                // with Hidden plus Directory.
                directoryHiddenForKey.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

                String magicKeyFile = magicKey + "\\load.dat";
                // The GUID is written only once, on first use. Deleting or changing this file
                // changes the installation id, so licenses bound to the old id stop matching.
                if (!FileUtils.FileExists(magicKeyFile))
                {
                    File.WriteAllText(magicKeyFile, Guid.NewGuid().ToString());
                }

				return File.ReadAllText(magicKeyFile) + productIdHash;
			}
			catch (Exception e)
			{
				showMessageIfDebuggingLicense("Exception has occurred, so a random magic key will be automatically generated. " + e.Message);
				return Guid.NewGuid().ToString();
			}
		}

        /// <summary>
        /// Same output shape as GetHardwareId. The id comes from the pre-version-4 raw key and is
        /// used only as checkLicense's fallback.
        /// </summary>
        public static String PreVersion4_GetHardwareId(String internalHardwareId) {
            return string.Format("{0}-{1}", internalHardwareId, preVersion4_installationId);
        }

        /// <summary>
        /// Same hashing and 4-4 hex grouping as installationId; only the raw key source differs.
        /// </summary>
        private static string preVersion4_installationId {
            get {
                MD5 md5 = MD5.Create();

                var key = new List<byte>();
                byte[] magicKeyByte = md5.ComputeHash(Encoding.ASCII.GetBytes(preVersion4_getMagicKeyRaw()));

                key.AddRange(magicKeyByte);
                magicKeyByte = md5.ComputeHash(magicKeyByte);

                key.AddRange(new byte[] { 0xff, 0x00, 0x54, 0x32, 0x23 });
                key.AddRange(magicKeyByte);
                magicKeyByte = md5.ComputeHash(key.ToArray());

                var HexDec = BitConverter.ToString(magicKeyByte).Replace("-", "");
                var result = "";
                for (var index = 0; index < 2; ++index) {
                    result += HexDec.Substring(index * 4, 4);
                    if (index != 1) result += "-";
                }

                return result;
            }
        }

        /// <summary>
        /// Builds the raw key from the volume serial of the current directory's drive plus a
        /// per-executable GUID stored as the default value of a registry key under
        /// HKEY_CLASSES_ROOT. Missing keys are created, which needs write access there. Any
        /// failure, including a null from CreateSubKey, returns a random GUID.
        /// </summary>
        private static string preVersion4_getMagicKeyRaw() {
            try {
                Utilities.SetCurrentWorkingDirectoryToAssemblyEntryPoint();

                var md5 = MD5.Create();
                var exeLocation = Environment.CurrentDirectory;

                showMessageIfDebuggingLicense("Your current directory is " + exeLocation);

                // The first character of the current directory is taken as the drive letter, so
                // "D:\App" reads the serial of drive D.
                var magicKey = getHDDSerialNumber(exeLocation[0].ToString());
                showMessageIfDebuggingLicense("Your magic key is " + magicKey);

                if (Registry.ClassesRoot.OpenSubKey(@"DirectAv\") == null) {
                    var key = Registry.ClassesRoot.CreateSubKey(@"DirectAv\");
                    if (key == null) {
                        throw new ArgumentException("Failed Operation.");
                    }
                    key.SetValue(null, @"Direct Av Library");
                }

                //make sure regkey is there!
                if (Registry.ClassesRoot.OpenSubKey(@"DirectAv\CLSID\") == null) {
                    var key = Registry.ClassesRoot.CreateSubKey(@"DirectAv\CLSID\");
                    if (key == null) {
                        throw new ArgumentException("Failed Operation.");
                    }
                }

                var fileName = AssemblyUtils.ExecutableName;
                if (fileName == null) {
                    throw new ArgumentException("Failed Operation.");
                }

                // Only two service names are remapped here, compared with four in getMagicKeyRaw.
                switch (fileName.ToLower()) {
                    case "avalanchestservice.exe": fileName = "AvalancheSTServer.exe"; break;
                    case "avalanchettxservice.exe": fileName = "AvalancheTTXServer.exe"; break;
                }

                showMessageIfDebuggingLicense("Your product_id is " + fileName);

                fileName = BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(fileName))).Replace("-", "");

                var regKeyName = @"DirectAv\CLSID\\" + fileName;
                var regKey = Registry.ClassesRoot.OpenSubKey(regKeyName);
                if (regKey == null) {
                    regKey = Registry.ClassesRoot.CreateSubKey(regKeyName);
                    if (regKey == null) {
                        throw new ArgumentException("Failed Operation.");
                    }
                    // The GUID is set only when the key is first created; later runs read back the
                    // same value.
                    regKey.SetValue(null, Guid.NewGuid().ToString());
                }

                var magicRegKey = (string) regKey.GetValue(null);
                if (string.IsNullOrEmpty(magicRegKey)) {
                    throw new ArgumentException("Failed Operation.");
                }

                magicKey += magicRegKey;
                return magicKey;

            } catch (Exception e) {
                showMessageIfDebuggingLicense("Exception has occurred, so a random magic key will be automatically generated. " + e.Message);
                return Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Appends ":\" to form a root path such as "C:\" and returns the volume serial number as a
        /// decimal string.
        /// </summary>
        private static string getHDDSerialNumber(string strDriveLetter) {
            var volumeserialnumber = 0u;
            var maximumcomponentlength = 0u;
            var volumeLabel = new StringBuilder(MAX_FILENAME_LEN);
            var filesystemflags = 0u;
            var systemName = new StringBuilder(MAX_FILENAME_LEN);
            strDriveLetter = strDriveLetter + @":\";
            var ok = GetVolumeInformation(strDriveLetter, volumeLabel, (uint) volumeLabel.Capacity, ref volumeserialnumber, ref maximumcomponentlength, ref filesystemflags, systemName, (uint) systemName.Capacity);
            var returnValue = Convert.ToString(volumeserialnumber);
            return returnValue;
        }
        /// <summary>
        /// Capacity of the volume-label and file-system-name buffers, which is also passed to the
        /// API as their sizes.
        /// </summary>
        private const int MAX_FILENAME_LEN = 256;

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern long GetVolumeInformation(string PathName, StringBuilder VolumeNameBuffer, UInt32 VolumeNameSize,
                               ref UInt32 VolumeSerialNumber, ref UInt32 MaximumComponentLength, ref UInt32 FileSystemFlags,
                               StringBuilder FileSystemNameBuffer, UInt32 FileSystemNameSize);

        /// <summary>
        /// Builds a new dictionary on each read. CompanyName is always added with whatever
        /// GetLicenseEntry returns. DepartmentName is added only when it is present and non-empty.
        /// </summary>
        public static Dictionary<string, string> LicenseOwnershipEntries {
            get {
                var result = new Dictionary<string, string>();
                result["CompanyName"] = LicenseInfo.GetLicenseEntry(LicenceKey.CompanyName);

                if (LicenseInfo.ContainsLicenseEntry(LicenceKey.DepartmentName)) {
                    var departmentName = LicenseInfo.GetLicenseEntry(LicenceKey.DepartmentName);
                    if (!string.IsNullOrEmpty(departmentName)) {
                        result["DepartmentName"] = departmentName;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The family flags below classify ProductUtils.CurrentProductType by exact string. They
        /// overlap: IsSTProduct is also true for every Aerodrome-X variant.
        /// </summary>
        public static bool IsTTXProduct {
            get {
                var productType = ProductUtils.CurrentProductType;
                switch (productType) {
                    case "Avalanche TTX":
                    case "Avalanche TTX App":
                    case "Avalanche TTX Server":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public static bool IsTeamReadyProduct {
            get {
                var productType = ProductUtils.CurrentProductType;
                switch (productType) {
                    case "TeamReady":
                    case "TeamReady App":
                    case "TeamReady Server":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public static bool IsAerodromeXProduct {
            get {
                var productType = ProductUtils.CurrentProductType;
                switch (productType) {
                    case "Aerodrome-X":
                    case "Aerodrome-X App":
                    case "Aerodrome-X Server":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public static bool IsSTProduct {
            get {
                var productType = ProductUtils.CurrentProductType;
                switch (productType) {
                    case "Avalanche ST":
                    case "Avalanche ST App":
                    case "Avalanche ST Server":
                    case "Avalanche ST Express":
                    case "Aerodrome-X":
                    case "Aerodrome-X App":
                    case "Aerodrome-X Server":
                        return true;
                    default:
                        return false;
                }
            }
        }

        public static Dictionary<string, string> GetClientLicenseDictionary() {
            // Returns the stored dictionary itself, not a copy, so callers that modify it change
            // the live license.
            return _licenseInfo.LicenseDictionary;
        }

        /// <summary>
        /// Copies the file the license was loaded from into the entry assembly's directory,
        /// overwriting any file with the same name. It does nothing when there is no source path or
        /// the file no longer exists, and a failed copy is only logged as a warning.
        /// </summary>
        public static void CopyValidLicenseToInstallationFolderAsEzirizWorkaround() {
            var loadedFromFile = _licenseInfo.LoadedFromFile;
            if (loadedFromFile != null && File.Exists(loadedFromFile)) {
                var licenseFilename = Path.GetFileName(loadedFromFile);
                if (licenseFilename != null) {
                    var destinationInExeFolder = Path.Combine(AssemblyUtils.EntryAssemblyDirectory, licenseFilename);
                    try {
                        File.Copy(loadedFromFile, destinationInExeFolder, true);
                    } catch (Exception exception) {
                        Devel.LogWarning(exception, "The license file {0} could not be copied to the installation folder {1}", licenseFilename, destinationInExeFolder);
                    }
                } else {
                    Devel.LogWarning("Couldn't copy the loaded license file to the installation folder because the loaded license file was {0}", loadedFromFile);
                }
            }
        }
    }
}
