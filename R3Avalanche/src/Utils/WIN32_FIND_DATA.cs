/*
 * Managed layout of the Win32 find-data record, in field order with fixed 260- and 14-character
 * name buffers. File size is nFileSizeHigh × 2^32 + nFileSizeLow, so High 1 and Low 5 give
 * 4294967301 bytes.
 */
using System.Runtime.InteropServices;

namespace R3.Avalanche.Utils
{
    [StructLayout(LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
    public struct WIN32_FIND_DATA
    {
        public uint dwFileAttributes;
        public System.Runtime.InteropServices.FILETIME ftCreationTime;
        public System.Runtime.InteropServices.FILETIME ftLastAccessTime;
        public System.Runtime.InteropServices.FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=14)]
        public string cAlternateFileName;
    }
}
