using System.IO;
using System.Reflection;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Where the running program's entry assembly lives. A host without a managed entry assembly
    /// (for example a test runner) falls back to this assembly for the file and directory, and has
    /// no executable name.
    /// </summary>
    public static class AssemblyUtils
    {
        public static string EntryAssemblyFile
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(AssemblyUtils).Assembly).Location; }
        }

        public static string EntryAssemblyDirectory
        {
            get { return Path.GetDirectoryName(EntryAssemblyFile); }
        }

        /// <summary>
        /// The entry executable's file name, e.g. "AvalancheSTServer.exe"; null when there is no
        /// entry assembly.
        /// </summary>
        public static string ExecutableName
        {
            get
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                return entryAssembly == null ? null : Path.GetFileName(entryAssembly.Location);
            }
        }
    }
}
