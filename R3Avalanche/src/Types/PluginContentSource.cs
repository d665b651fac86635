/*
 * Serves files from one plugin folder. It reads a file's bytes and last-write time by a path
 * relative to that folder, refuses any path that resolves outside it, and reports a hash of the
 * whole folder for synchronization. An empty or null base path means the current directory when
 * resolving items.
 */
using System;
using System.IO;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public class PluginContentSource : IPluginContentSource
    {
        private string basePath;

        public PluginContentSource(string basePath)
        {
            this.basePath = basePath;
        }

        /// <summary>
        /// Returns false for every input, so no file is ever reported as matching the local hash.
        /// </summary>
        public bool IsFileIdentical(string remoteFilename, byte[] localMd5Hash)
        {
            return false;
        }

        public byte[] GetFileContents(string remoteFilename, out DateTime lastModifiedTime)
        {
            string itemPath = resolveItemPath(remoteFilename);
            lastModifiedTime = File.GetLastWriteTime(itemPath);

            return File.ReadAllBytes(itemPath);
        }

        private string resolveItemPath(string remoteFilename)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            string itemPath = Path.GetFullPath(Path.Combine(root, remoteFilename));
            // A separator is appended before the prefix test so that a sibling folder whose name
            // starts with the root's name cannot pass. For example, with root C:\app\plugins, the
            // name "..\pluginsOld\a.dll" resolves to C:\app\pluginsOld\a.dll, which fails against
            // C:\app\plugins\ and throws.
            string rootPrefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) || root.EndsWith(Path.AltDirectorySeparatorChar.ToString())
                ? root
                : root + Path.DirectorySeparatorChar;
            if (!itemPath.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException(string.Format("The file \"{0}\" is outside the plugin folder.", remoteFilename));
            }
            return itemPath;
        }

        public byte[] GetSynchronizationHash()
        {
            return FileUtils.GetDirectoryMD5Hash(basePath);
        }

        public override string ToString()
        {
            return string.Format("Plugin Content Source for plugin folder: {0}", basePath);
        }
    }
}
