using System;
using System.IO;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Copies files under &lt;FastCache&gt;\MachineSideCache\&lt;id&gt;. Each copy has a sibling
    /// ".info" holding the key it was stored with.
    /// </summary>
    public class MachineCacheManager
    {
        private const string INFO_EXTENSION = ".info";

        public string CacheManagerId { get; private set; }

        public MachineCacheManager(string cacheManagerId)
        {
            CacheManagerId = cacheManagerId;
        }

        /// <summary>
        /// Returns the path only when both files exist and the stored key equals the requested one
        /// by name, checksum and length. Otherwise, or on any error, it returns null.
        /// </summary>
        public string GetCacheFile(MachineCacheKey key)
        {
            try
            {
                string cacheFile = getCacheFileLocation(key);

                string cacheFileInfo = cacheFile + INFO_EXTENSION;

                if (FileUtils.FileExists(cacheFile) && FileUtils.FileExists(cacheFileInfo))
                {
                    MachineCacheKey possibleKey = (MachineCacheKey)SerializeUtils.FromByteArray(File.ReadAllBytes(cacheFileInfo));

                    // cache hit!!!
                    if (Equals(key, possibleKey))
                    {
                        return cacheFile;
                    }
                }
            }
            catch (Exception e)
            {
                // This method checks a fast cache for a bigger file. It can be called many times on users machines, and should
                // not be able to cause any errors on the users systems, no matter what causes them on the test systems.
                Devel.CriticalWriteException(e);
            }

            return null;
        }

        /// <summary>
        /// Errors propagate, unlike GetCacheFile. The old pair is deleted first and the .info is
        /// written last, so a copy without its .info counts as a miss.
        /// </summary>
        public void SetCacheFile(MachineCacheKey key, string originalFile)
        {
            string cacheFile = getCacheFileLocation(key);
            string cacheFileInfo = cacheFile + INFO_EXTENSION;

            // delete any previous files - we're about to re-create both
            FileUtils.FileDelete(cacheFile);
            FileUtils.FileDelete(cacheFileInfo);

            // copy cache file and meta info and keep the same timestamps of the file.
            File.Copy(originalFile, cacheFile, true);
            FileUtils.CopyTimeDetails(originalFile, cacheFile);

            // save meta info
            SerializeUtils.ToFile(cacheFileInfo, key);
        }

        private string getCacheFileLocation(MachineCacheKey key)
        {
            string cacheRootDir = getRootCacheDirectory();

            // Filename "model.bin" with Checksum "ABC123" gives "model.bin_ABC123". Length is not
            // in the name; it is checked through the .info on lookup.
            string cachedFileName = string.Format("{0}_{1}", key.Filename, key.Checksum);
            return Path.Combine(cacheRootDir, cachedFileName);
        }

        private string getRootCacheDirectory()
        {
            // Trimming avoids a doubled backslash when the configured path ends with one.
            string fast_cache = ConfigurationHub.FastCacheDirectory.TrimEnd('\\');
            string cacheRootDir = string.Format(@"{0}\MachineSideCache\{1}", fast_cache, CacheManagerId);

            FileUtils.EnsureDirectoryExists(cacheRootDir);
            return cacheRootDir;
        }
    }
}
