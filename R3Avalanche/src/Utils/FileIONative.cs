using System.ComponentModel;
using System.Runtime.InteropServices;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// File operations straight through kernel32, so paths with the \\?\ prefix work.
    /// </summary>
    public static class FileIONative
    {
        [DllImport("kernel32.dll", EntryPoint = "DeleteFileW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool DeleteFile(string lpFileName);

        /// <summary>
        /// Throws a Win32Exception when the file could not be deleted.
        /// </summary>
        public static void Delete(string path)
        {
            if (!DeleteFile(path))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}
