/*
 * Opens files and sets file times through kernel32 CreateFileW, adding the \\?\ or \\?\UNC\
 * long-path prefix to each path passed to it. The Open overloads, OpenRead and OpenWrite turn
 * FileMode, FileAccess and FileShare into Win32 flags through the three Get helpers. They then
 * take a handle from getFileHandle and wrap it in a FileStream. SetFileTime reuses getFileHandle
 * and passes the three times as unmanaged FILETIME buffers that it frees afterwards. Directory
 * creation falls back from Directory.CreateDirectory to a loop that creates one level at a time,
 * and CopyFileCmdLine hands the copy to xcopy.exe.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace System.IO
{
    public class Win32File
    {
        /// <summary>
        /// Two 32-bit halves of a Windows FILETIME, low then high, so the struct lines up with the
        /// 64-bit value copied through unmanaged memory below.
        /// </summary>
        [ComVisible(false)]
        private struct FILETIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        }

        /// <summary>
        /// Win32 sets this code when CREATE_ALWAYS or OPEN_ALWAYS opens a file that already exists;
        /// getFileHandle counts it as success for those modes.
        /// </summary>
        private const int ERROR_ALREADY_EXISTS = 183;
        private const uint FILE_BEGIN = 0;
        private const uint FILE_CURRENT = 1;
        private const uint FILE_END = 2;

        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint GENERIC_EXECUTE = 0x20000000;
        private const uint GENERIC_ALL = 0x10000000;

        private const uint FILE_APPEND_DATA = 0x00000004;

        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        private const uint FILE_SHARE_DELETE = 0x00000004;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;

        private const uint CREATE_NEW = 1;
        private const uint CREATE_ALWAYS = 2;
        private const uint OPEN_EXISTING = 3;
        private const uint OPEN_ALWAYS = 4;
        private const uint TRUNCATE_EXISTING = 5;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern SafeFileHandle CreateFileW(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile
            );

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern uint SetFilePointer(
            [In] SafeFileHandle hFile,
            [In] int lDistanceToMove,
            [In] IntPtr lpDistanceToMoveHigh,
            [In] uint dwMoveMethod
            );

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern uint SetFileTime(
            [In] SafeFileHandle hFile,
            [In] IntPtr creationTime,
            [In] IntPtr lastAccess,
            [In] IntPtr lastWriteTime
        );

        /// <summary>
        /// Maps a FileMode to the CreateFileW creation disposition; a value not listed leaves 0.
        /// </summary>
        private static uint GetMode(FileMode mode)
        {
            uint dwMode = 0;
            switch (mode)
            {
                case FileMode.CreateNew:
                    dwMode = CREATE_NEW;
                    break;
                case FileMode.Create:
                    dwMode = CREATE_ALWAYS;
                    break;
                case FileMode.Append:
                    dwMode = FILE_APPEND_DATA;
                    break;
                case FileMode.Open:
                    dwMode = OPEN_EXISTING;
                    break;
                case FileMode.OpenOrCreate:
                    dwMode = OPEN_ALWAYS;
                    break;
                case FileMode.Truncate:
                    dwMode = TRUNCATE_EXISTING;
                    break;
            }
            return dwMode;
        }

        /// <summary>
        /// Maps FileAccess to generic rights, e.g. ReadWrite gives GENERIC_READ | GENERIC_WRITE =
        /// 0xC0000000; any other value leaves 0.
        /// </summary>
        private static uint GetAccess(FileAccess access)
        {
            uint dwAccess = 0;
            switch (access)
            {
                case FileAccess.Read:
                    dwAccess = GENERIC_READ;
                    break;
                case FileAccess.ReadWrite:
                    dwAccess = GENERIC_READ | GENERIC_WRITE;
                    break;
                case FileAccess.Write:
                    dwAccess = GENERIC_WRITE;
                    break;
            }
            return dwAccess;
        }

        /// <summary>
        /// Matches exact values only: a combination not listed, such as FileShare.Read |
        /// FileShare.Delete, hits no case and yields 0, which shares nothing.
        /// </summary>
        private static uint GetShare(FileShare share)
        {
            uint dwShare = 0;
            switch (share)
            {
                case FileShare.Read:
                    dwShare = FILE_SHARE_READ;
                    break;
                case FileShare.ReadWrite:
                    dwShare = FILE_SHARE_READ | FILE_SHARE_WRITE;
                    break;
                case FileShare.Write:
                    dwShare = FILE_SHARE_WRITE;
                    break;
                case FileShare.Delete:
                    dwShare = FILE_SHARE_DELETE;
                    break;
                case FileShare.None:
                    dwShare = 0;
                    break;
            }
            return dwShare;
        }

        /// <summary>
        /// Opens a file with read/write access
        /// </summary>
        public static FileStream Open(string filepath, FileMode mode)
        {
            return openFileStream(filepath, mode, FileAccess.ReadWrite, FileShare.None);
        }

        /// <summary>
        /// Like the two-argument overload, the share mode defaults to FileShare.None, so other
        /// opens of the file are refused while this stream is open.
        /// </summary>
        public static FileStream Open(string filepath, FileMode mode, FileAccess access)
        {
            return openFileStream(filepath, mode, access, FileShare.None);
        }

        public static FileStream Open(string filepath, FileMode mode, FileAccess access, FileShare share)
        {
            return openFileStream(filepath, mode, access, share);
        }

        private static FileStream openFileStream(string filepath, FileMode mode, FileAccess access, FileShare share)
        {
            // getFileHandle throws on failure, so the FileStream is only built over a handle that
            // passed its checks; the stream takes over the handle, and closing the stream closes
            // the file.
            SafeFileHandle handle = getFileHandle(filepath, mode, access, share);
            FileStream fs = new FileStream(handle, access);
            // In Append mode the handle has append rights only, and the pointer is moved to the
            // end so writing starts after the existing content.
            if (mode == FileMode.Append && !handle.IsInvalid)
                SetFilePointer(handle, 0, IntPtr.Zero, FILE_END);
            return fs;
        }

        private static SafeFileHandle getFileHandle(string filepath, FileMode mode, FileAccess access, FileShare share)
        {
            uint dwMode = GetMode(mode);
            uint dwAccess = GetAccess(access);
            uint dwShare = GetShare(share);

            // Append replaces the mapped access with FILE_APPEND_DATA alone, so the FileAccess
            // passed in has no effect in that mode.
            if (mode == FileMode.Append)
                dwAccess = FILE_APPEND_DATA;

            // The prefix makes Windows take the path as given, without normalising it or applying
            // the MAX_PATH limit: C:\data\a.txt becomes \\?\C:\data\a.txt, and \\srv\share\a.txt
            // becomes \\?\UNC\srv\share\a.txt.
            if (filepath.StartsWith(@"\\"))
            {
                // unc
                filepath = @"\\?\UNC\" + filepath.Substring(2, filepath.Length - 2);
            }
            else
            {
                // not unc
                filepath = @"\\?\" + filepath;
            }
                

            SafeFileHandle handle = CreateFileW(filepath,
                                                dwAccess,
                                                dwShare,
                                                IntPtr.Zero,
                                                dwMode,
                                                FILE_ATTRIBUTE_NORMAL,
                                                IntPtr.Zero);
            // Read straight after the call, while the code CreateFileW set is still the thread's
            // last error.
            int err = Marshal.GetLastWin32Error();

            // Append, Create and OpenOrCreate accept ERROR_ALREADY_EXISTS (183), which Win32 reports
            // when an existing file is opened successfully. Any other nonzero code is an error, as is
            // an invalid handle.
            if ((err > 0 && ((mode != FileMode.Append && mode != FileMode.Create && mode != FileMode.OpenOrCreate) || (err != ERROR_ALREADY_EXISTS))) || (handle.IsInvalid))
            {
                throw new Exception("Error opening file Win32 Error:" + err);
            }
            return handle;
        }

        /// <summary>
        /// Opens for reading and lets other readers share the file; OpenWrite below uses
        /// OpenOrCreate, so a missing file is created, and it shares nothing.
        /// </summary>
        public static FileStream OpenRead(string filepath)
        {
            return Win32File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public static FileStream OpenWrite(string filepath)
        {
            return Win32File.Open(filepath, FileMode.OpenOrCreate, FileAccess.Write);
        }

        /// <summary>
        /// Sets the specified file's creation time, last access time, and last write time to the specified value.
        /// </summary>
        /// <param name="path">The absolute path to the file.</param>
        /// <param name="creationTime">The file datetime on the local computer.</param>
        /// <param name="lastAccess">The last access time of the file on the local computer.</param>
        /// <param name="lastWriteTime">The last modified time of the file on the local computer.</param>
        public static void SetFileTime(string path, DateTime creationTime, DateTime lastAccess, DateTime lastWriteTime)
        {
            FILETIME fCretime = dateTime2FileTime(creationTime);
            FILETIME fAcctime = dateTime2FileTime(lastAccess);
            FILETIME fWtime = dateTime2FileTime(lastWriteTime);

            IntPtr pCretime = IntPtr.Zero;
            IntPtr pAcctime = IntPtr.Zero;
            IntPtr pWtime = IntPtr.Zero;
            // Left null and zero until acquired, so if any step throws, the finally block releases
            // only what was actually obtained.
            SafeFileHandle fileHandle = null;

            try
            {
                fileHandle = getFileHandle(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                pCretime = convert2Pointer(fCretime);
                pAcctime = convert2Pointer(fAcctime);
                pWtime = convert2Pointer(fWtime);
                // Each pointer refers to its own unmanaged FILETIME copy, so one call sets
                // creation, last access and last write time together.
                SetFileTime(fileHandle, pCretime, pAcctime, pWtime);
            }
            finally
            {
                if (pCretime != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pCretime);
                }
                if (pAcctime != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pAcctime);
                }
                if (pWtime != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pWtime);
                }
                if(fileHandle != null)
                {
                    fileHandle.Close();
                }
            }
        }

        /// <summary>
        /// Copies the struct into newly allocated unmanaged memory; the caller owns the buffer and
        /// must free it with Marshal.FreeHGlobal, as SetFileTime does.
        /// </summary>
        static IntPtr convert2Pointer(FILETIME time)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(time));
            Marshal.StructureToPtr(time, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Reads the two 32-bit halves back as one 64-bit value by copying the struct into
        /// unmanaged memory and reading a long from it, then converts that file time to a local
        /// DateTime.
        /// </summary>
        static DateTime fileTime2DateTime(FILETIME ft)
        {
            IntPtr p = IntPtr.Zero;
            try
            {
                long[] longTime = new long[1];
                p = Marshal.AllocHGlobal(Marshal.SizeOf(ft));
                Marshal.StructureToPtr(ft, p, false);
                Marshal.Copy(p, longTime, 0, 1);
                return DateTime.FromFileTime(longTime[0]);
            }
            finally
            {
                if (p != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(p);
                }
            }
        }

        /// <summary>
        /// Reverse of fileTime2DateTime: ToFileTime gives the 64-bit count of 100-nanosecond
        /// intervals since 1601 UTC, which is written to unmanaged memory and read back as the
        /// struct, splitting it into its low and high halves.
        /// </summary>
        static FILETIME dateTime2FileTime(DateTime time)
        {
            IntPtr p = IntPtr.Zero;
            FILETIME fTime;
            try
            {
                long[] longTime = {time.ToFileTime()};
                fTime = new FILETIME();
                p = Marshal.AllocHGlobal(Marshal.SizeOf(fTime));
                Marshal.Copy(longTime, 0, p, 1);
                fTime = (FILETIME)Marshal.PtrToStructure(p, typeof(FILETIME));
            }
            finally
            {
                if (p != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(p);
                }
            }
            return fTime;
        }

        /// <summary>
        /// Tries the managed Directory.CreateDirectory first and, on any exception, builds the tree
        /// one level at a time through the prefixed Win32 call.
        /// </summary>
        public static void EnsureDirectoryExists(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
                createDirectoryRecursively(path);
            }
        }

        /// <summary>
        /// Walks the normalised path separator by separator and creates each prefix in turn.
        /// Example: C:\a\\b becomes C:\a\b\, the search starts after the drive at index 3, and the
        /// loop creates \\?\C:\a and then \\?\C:\a\b. For \\srv\share\x it starts after the server
        /// name and creates \\?\UNC\srv\share and then \\?\UNC\srv\share\x.
        /// </summary>
        private static void createDirectoryRecursively(string path)
        {
            // convert dblslashes to single, keeping the leading pair of a UNC path
            bool unc = path.StartsWith(@"\\");
            path = (unc ? @"\" : "") + path.Replace(@"\\", @"\").TrimEnd('\\') + @"\";

            int startIndex = unc ? path.IndexOf('\\', 2) : path.IndexOf(@":\", 0) + @":\".Length;
            // Only the UNC branch can produce -1 here, when no separator follows the server name;
            // otherwise the added length keeps the index at 1 or more.
            if (startIndex == -1)
                throw new ArgumentException(string.Format(@"Failed to create path {0}", path));
            do
            {
                startIndex = path.IndexOf('\\', startIndex + 1);
                if (startIndex != -1)
                {
                    string trimmedpath = path.Substring(0, startIndex).Trim('\\');
                    Win32API.CreateDirectory((unc ? @"\\?\UNC\" : @"\\?\") + trimmedpath, new Win32API.SECURITY_ATTRIBUTES());
                }
            } while (startIndex != -1);
        }

        /// <summary>
        /// Copies by running xcopy.exe instead of using the handle-based calls, and strips any \\?\
        /// prefix first so xcopy gets plain paths.
        /// </summary>
        public static void CopyFileCmdLine(string source, string destination)
        {
            source      = ensureNotUNC(source);
            destination = ensureNotUNC(destination);

            try
            {
                // A failed delete, for example of a destination that does not exist, is swallowed
                // so the copy still goes ahead.
                FileIONative.Delete(destination);
            }
            catch (Exception)
            {
            }

            // Creates an empty destination file so that it already exists when xcopy runs; /Y then
            // overwrites it without a prompt, and xcopy does not stop to ask whether the
            // destination names a file or a directory.
            using(OpenWrite(destination)){}

            Utilities.ExecuteShellCommand(@"xcopy.exe", @"/Y " + string.Format(@"""{0}"" ""{1}""", source, destination));
        }

        private static string ensureNotUNC(string filePath)
        {
            if (filePath.StartsWith(@"\\?\"))
            {
                filePath = filePath.Substring(@"\\?\".Length);
            }

            return filePath;
        }

        private static string ensureUNC(string source)
        {
            if (!source.StartsWith(@"\\?\"))
                source = @"\\?\" + source;

            return source;
        }

        /// <summary>
        /// Creates a directory through cmd.exe mkdir, with the path prefixed by \\?\ and quoted so
        /// that spaces survive.
        /// </summary>
        private static void useMkDirToCreateDirectory(string path)
        {
            // NB: purposely did not use ensureUNC here
            if (!path.StartsWith(@"\\?\"))
                path = @"\\?\" + path;

            Utilities.ExecuteShellCommand(@"cmd.exe", @"/C mkdir " + string.Format(@"""{0}""", path));
        }
    }
}
