/*
 * Works out, once per process, the directory used as a fast local cache: the lookup starts on a
 * background thread when the class is first used, and FastCacheDirectory blocks until it has
 * finished.
 */
using System.IO;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public static class ConfigurationHub
    {
        private static readonly AsyncVariable<string> fastCacheDirectory = new AsyncVariable<string>(getFastCacheDirectory);
        public static string FastCacheDirectory
        {
            get
            {
                return fastCacheDirectory.Value;
            }
        }
        /// <summary>
        /// A configured directory is used if it exists, or created if it is only named; any
        /// exception there is swallowed and the temp path plus "Fast Cache" is used instead, with
        /// C:\tmp\ as the base when the temp path is missing.
        /// </summary>
        private static string getFastCacheDirectory()
        {
            // Get fast cache directory
            try
            {
                string configured_fast_cache = ConfigUtils.GetConfig("FastCacheDirectory", notify_if_not_exists: false, convert_relative_path_to_absolute: false);
                if (FileUtils.DirectoryExists(configured_fast_cache))
                    return configured_fast_cache;

                if (!string.IsNullOrEmpty(configured_fast_cache))
                {
                    Directory.CreateDirectory(configured_fast_cache);
                    return configured_fast_cache;
                }
            }
            catch (System.Exception) { }

            string tmp_base = Path.GetTempPath() ?? "";
            if (!Directory.Exists(tmp_base))
                tmp_base = @"C:\tmp\";

            string default_tmp_fast_cache = Path.Combine(tmp_base, "Fast Cache");
            FileUtils.EnsureDirectoryExists(default_tmp_fast_cache);
            return default_tmp_fast_cache;
        }
    }
}
