/*
 * Declares the Desktop Window Manager thumbnail calls and the structures they pass. A thumbnail is
 * registered between a destination window and a source window, sized and placed through
 * DwmUpdateThumbnailProperties, and released with DwmUnregisterThumbnail. Each call returns an
 * HRESULT, which is zero on success.
 */
using System;
using System.Runtime.InteropServices;

namespace Thumbs
{
    /// <summary>
    /// The Desktop Window Manager's thumbnail functions (dwmapi.dll), which draw a live copy of one
    /// window inside another.
    /// </summary>
    internal static class DWMApi
    {
        [DllImport("dwmapi.dll")]
        public static extern int DwmRegisterThumbnail(IntPtr dest, IntPtr src, out IntPtr thumb);

        [DllImport("dwmapi.dll")]
        public static extern int DwmUnregisterThumbnail(IntPtr thumb);

        [DllImport("dwmapi.dll")]
        public static extern int DwmQueryThumbnailSourceSize(IntPtr thumb, out PSIZE size);

        [DllImport("dwmapi.dll")]
        public static extern int DwmUpdateThumbnailProperties(IntPtr thumb, ref DWM_THUMBNAIL_PROPERTIES props);
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct PSIZE
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// Which members of DWM_THUMBNAIL_PROPERTIES are set.
    /// </summary>
    [Flags]
    internal enum DWM_TNP
    {
        RECTDESTINATION = 0x00000001,
        RECTSOURCE = 0x00000002,
        OPACITY = 0x00000004,
        VISIBLE = 0x00000008,
        SOURCECLIENTAREAONLY = 0x00000010
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct DWM_THUMBNAIL_PROPERTIES
    {
        /// <summary>
        /// dwFlags holds DWM_TNP bits that name which of the following members an update applies;
        /// opacity runs from 0 to 255.
        /// </summary>
        public int dwFlags;
        public Rect rcDestination;
        public Rect rcSource;
        public byte opacity;
        /// <summary>
        /// The bool members marshal by default as 4-byte Win32 BOOL values, which matches the
        /// native layout.
        /// </summary>
        public bool fVisible;
        public bool fSourceClientAreaOnly;
    }
}
