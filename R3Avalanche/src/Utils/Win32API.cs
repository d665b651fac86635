using System;
using System.Runtime.InteropServices;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// kernel32 calls that take \\?\ long paths, used by Win32File.
    /// </summary>
    public static class Win32API
    {
        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            public int nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES));
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        /// <summary>
        /// Returns false when the directory could not be made, for example because it exists.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateDirectoryW", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateDirectory(string lpPathName, SECURITY_ATTRIBUTES lpSecurityAttributes);
    }
}
