/*
 * Locates the database of an earlier installation so it can be migrated. A product name is mapped
 * to a Windows service name. The same name is also mapped to a data directory, through a fixed
 * debug path or the installer's registry entry. OLD_IsPostgresDBExists combines both lookups and
 * reports an old database as present only when its data directory exists and its service is
 * running. Every lookup returns null for a product name it does not recognise.
 */
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public static class DBMigrationConstants
    {
        // 5.0.8b was an orphan release that starts using a new from 2.*,3.*,4.*
        // but still uses the same DB structure as 5.0.8
        public static string OLD_GetDatabaseServiceName(string productName)
        {
            // The name is passed through Devel.ChangeApplicationNameIfDebug before matching, so
            // the comparisons below see its result rather than the caller's value.
            productName = Devel.ChangeApplicationNameIfDebug(productName);

            if (productName == "Avalanche Debug")
                return "postgresql-9.0";
            else if (productName == "Avalanche ST")
                return "Avalanche ST Database Service";
            else if (productName == "Avalanche ST Server")
                return "Avalanche ST Server Database Service";
            else if (productName == "Avalanche TTX")
                return "Avalanche TTX Database Service";
            else if (productName == "Avalanche TTX Server")
                return "Avalanche TTX Server Database Service";
            else if (productName == "TeamReady")
                return "TeamReady Database Service";
            else if (productName == "TeamReady Server")
                return "TeamReady Server Database Service";
            else if (productName == "Avalanche ST Express")
                return "Avalanche ST Express Database Service";
            else
                return null;
        }

        /// <summary>
        /// Returns the Data subfolder of the install directory, or null when the install directory
        /// is unknown or that subfolder does not exist. Unlike OLD_GetDatabaseServiceName, it
        /// matches the name exactly as passed.
        /// </summary>
        public static string OLD_GetDatabaseDirectory(string productName)
        {
            string installDir;

            if (productName == "Avalanche Debug")
                installDir = "C:\\Program Files\\PostgreSQL\\9.0\\";
            else
                installDir = OLD_getInstallPathFromRegistry(productName);

            if (installDir != null)
            {
                string dataDir = Path.Combine(installDir, "Data");
                if (Directory.Exists(dataDir))
                    return dataDir;
            }

            return null;
        }

        public static bool OLD_IsPostgresDBExists(string applicationName)
        {
            // Checked first so that no service lookup happens when there is no data directory.
            if (!FileUtils.DirectoryExists(OLD_GetDatabaseDirectory(applicationName)))
                return false;

            var service = Utilities.GetServiceController(OLD_GetDatabaseServiceName(applicationName));
            // A missing service controller, or any status other than Running such as Stopped or
            // StartPending, counts as no database.
            return (service != null && service.Status == ServiceControllerStatus.Running);
        }


        /// <summary>
        /// The debug name resolves to the folder holding the executing assembly; every other known
        /// name reads the InstallPath value from its own subkey under HKEY_LOCAL_MACHINE SOFTWARE.
        /// </summary>
        static string OLD_getInstallPathFromRegistry(string productName)
        {
            if (productName == "Avalanche Debug")
            {
                return new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName;
            }
            else if (productName == "Avalanche ST")
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Obnotix\\Avalanche ST");
                // A missing key falls through to the null return at the end; a key without an
                // InstallPath value gives null from GetValue, which the cast passes on as null.
                if (key != null)
                    return (string)key.GetValue("InstallPath");
            }
            else if (productName == "Avalanche ST Server")
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Obnotix\\Avalanche ST Server");
                if (key != null)
                    return (string)key.GetValue("InstallPath");
            }
            else if (productName == "Avalanche TTX")
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Obnotix\\Avalanche TTX");
                if (key != null)
                    return (string)key.GetValue("InstallPath");
            }
            else if (productName == "Avalanche TTX Server")
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Obnotix\\Avalanche TTX Server");
                if (key != null)
                    return (string)key.GetValue("InstallPath");
            }
            else if (productName == "TeamReady")
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Obnotix\\TeamReady");
                if (key != null)
                    return (string)key.GetValue("InstallPath");
            }
            else if (productName == "TeamReady Server")
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Obnotix\\TeamReady Server");
                if (key != null)
                    return (string)key.GetValue("InstallPath");
            }
            else if (productName == "Avalanche ST Express")
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Obnotix\\Avalanche ST Express");
                if (key != null)
                    return (string)key.GetValue("InstallPath");
            }

            return null;
        }
    }
}
