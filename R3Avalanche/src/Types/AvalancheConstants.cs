/*
 * Static product constants and helpers that map an application name to its display name, launcher
 * name and launcher download location, and that locate licence, plugin and install folders on
 * disk. The name mappings are string switches where an unknown name is returned unchanged. Path
 * helpers combine the executable's folder or per-product application data folders from Utilities
 * with fixed subfolder names, and the licence helper creates its folder before returning a path.
 */
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace R3.Avalanche.Types
{
    public static class AvalancheConstants
    {
        /// <summary>
        /// Matched exactly and case-sensitively by IsAKnownProduct; the "App" name variants used in
        /// the switches below are not in this list.
        /// </summary>
        public static readonly List<string> KnownProducts = new List<string>
        {
            "Avalanche ST",
            "Avalanche ST Server",
            "Avalanche TTX",
            "Avalanche TTX Server",
            "TeamReady",
            "TeamReady Server",
            "Aerodrome-X",
            "Aerodrome-X Server"
        };
        public const string DEFAULT_CLOUD_AVALANCHE_APP = "Avalanche ST App";
        public const string DEFAULT_CLOUD_AVALANCHE_SERVER = "Avalanche ST Server";
        public const string  AVALANCHE_ADMIN_TOOL_EXEC_NAME    =       "BackupUtility";


        /// <summary>
        /// True when the entry assembly's file name contains the admin tool name constant, compared
        /// case-insensitively, so a renamed executable that keeps that text still matches.
        /// </summary>
        public static bool IsObnotixBackupUtility
        {
            get
            {
                string assemblyName = new FileInfo(AssemblyUtils.EntryAssemblyFile).Name;
                assemblyName = assemblyName.ToLower();
                return assemblyName.Contains(AVALANCHE_ADMIN_TOOL_EXEC_NAME.ToLower());
            }
        }

        /// <summary>
        /// Folds each plain name and its "App" variant into the plain name; server names hit the
        /// default and are returned as passed.
        /// </summary>
        public static string GetFriendlyName(string applicationName)
        {
            switch (applicationName)
            {
                case "Avalanche ST":
                case DEFAULT_CLOUD_AVALANCHE_APP:
                    return "Avalanche ST";
                case "Avalanche TTX":
                case "Avalanche TTX App":
                    return "Avalanche TTX";
                case "TeamReady":
                case "TeamReady App":
                    return "TeamReady";
                case "Aerodrome-X":
                case "Aerodrome-X App":
                    return "Aerodrome-X";
                default:
                    return applicationName;
            }
        }

        /// <summary>
        /// Unlike GetFriendlyName, server names are mapped too, so app and server variants of one
        /// product share a launcher name.
        /// </summary>
        public static string GetLauncherName(string applicationName)
        {
            switch (applicationName)
            {
                case "Avalanche ST":
                case DEFAULT_CLOUD_AVALANCHE_APP:
                case DEFAULT_CLOUD_AVALANCHE_SERVER:
                case "Avalanche TTX":
                case "Avalanche TTX App":
                case "Avalanche TTX Server":
                    return "Avalanche Launcher";
                case "TeamReady":
                case "TeamReady App":
                case "TeamReady Server":
                    return "TeamReady Launcher";
                case "Aerodrome-X":
                case "Aerodrome-X App":
                case "Aerodrome-X Server":
                    return "Aerodrome-X Launcher";
                default:
                    return applicationName;
            }
        }

        /// <summary>
        /// For a name not listed, the name itself comes back rather than a location, so callers
        /// cannot tell the two apart by type.
        /// </summary>
        public static string GetLauncherDownloadLink(string applicationName)
        {
            switch (applicationName)
            {
                case "Avalanche ST":
                case DEFAULT_CLOUD_AVALANCHE_APP:
                case DEFAULT_CLOUD_AVALANCHE_SERVER:
                case "Avalanche TTX":
                case "Avalanche TTX App":
                case "Avalanche TTX Server":
                    return @"http://launcher1.example";
                case "TeamReady":
                case "TeamReady App":
                case "TeamReady Server":
                    return @"http://launcher2.example";
                case "Aerodrome-X":
                case "Aerodrome-X App":
                case "Aerodrome-X Server":
                    return @"http://launcher3.example";
                default:
                    return applicationName;
            }
        }

        public static string GetDebugName(string applicationName)
        {
            return string.Format("{0} Debug", applicationName);
        }


        public static bool IsAKnownProduct(string applicationName)
        {
            return KnownProducts.Contains(applicationName);
        }


        /// <summary>
        /// Creates the License folder under the product's application data when missing, then
        /// builds "&lt;releaseType&gt;.license" from the enum's name; the file itself is not
        /// checked or created.
        /// </summary>
        public static string GetLicenseFile(string applicationName, ReleaseType releaseType)
        {
            string licensePath = Path.Combine(Avalanche.Utils.Utilities.GetProductApplicationData(applicationName, true), @"License");
            FileUtils.EnsureDirectoryExists(licensePath);
            string templateName = string.Format("{0}.license", releaseType);
            string licenseFile = Path.Combine(licensePath, templateName);
            Devel.LogInfo("Looking for license {0}", licenseFile);
            return licenseFile;
        }

        /// <summary>
        /// Determines the default path that plugins can be found in
        /// 
        /// Depends on whether this app is in normal mode, or in Plugin Dev Mode (ie. being debugged in VisualStudio)
        /// </summary>
        public static string DefaultPluginsPath
        {
            get
            {
                // A Plugins folder next to the executable wins only if it exists and holds at
                // least one entry; otherwise the per-product application data Plugins folder is
                // used, without checking that it exists.
                string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
                string pluginPath = exeDir + @"\Plugins\";
                if (isPluginDirectoryValid(pluginPath))
                    return pluginPath;

                pluginPath = Path.Combine(Utilities.GetProductApplicationData(ProductDetails.ApplicationName, true), @"Plugins");
                return pluginPath;
            }
        }

        public static string DefaultPluginsPathForClient
        {
            get
            {
                return Path.Combine(Utilities.GetUserSpecificProductApplicationData(ProductDetails.ApplicationName), @"Plugins");
            }
        }

        /// <summary>
        /// An empty folder counts as invalid, which sends DefaultPluginsPath to the application
        /// data fallback.
        /// </summary>
        private static bool isPluginDirectoryValid(string pluginDir)
        {
            if (!FileUtils.DirectoryExists(pluginDir))
                return false;

            return Directory.GetFileSystemEntries(pluginDir).Length != 0;
        }

        public static string InstallPath
        {
            get
            {
                return FileUtils.StandardisePath(Path.GetDirectoryName(Application.ExecutablePath));
            }
        }
    }
}
