using System;
using System.Runtime.InteropServices;

namespace R3.Avalanche.Controls
{
    /// <summary>
    /// The Win32 device-context and layered-window functions (user32.dll, gdi32.dll) that a
    /// per-pixel-alpha window such as SpeechBubble draws itself with.
    /// </summary>
    internal static class APIHelp
    {
        /// <summary>
        /// Field order and sequential layout match the Win32 SIZE structure, which
        /// UpdateLayeredWindow reads by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Size
        {
            public int cx;
            public int cy;

            public Size(int cx, int cy)
            {
                this.cx = cx;
                this.cy = cy;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            public int x;
            public int y;

            public Point(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Four bytes in Win32 order; Pack = 1 keeps the struct at exactly 4 bytes with no padding
        /// between fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a false return failed, provided
        /// it is read straight after the call.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pprSrc, uint crKey, ref BLENDFUNCTION pblend, uint dwFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        /// <summary>
        /// Each DC from GetDC goes back through ReleaseDC with the same window handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        /// <summary>
        /// A DC from CreateCompatibleDC is freed with DeleteDC, not ReleaseDC.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
