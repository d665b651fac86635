/*
 * Helps Windows Forms code place, show and layer windows, turn screen pixels into
 * device-independent units, show or hide the taskbar and look for installed programs. The screen
 * DPI is read once and kept in static fields for every later conversion. The
 * show-and-bring-to-front helpers build on one another: bounds are set first, then the window is
 * made visible, then it is raised. The taskbar and install checks go straight to user32 and the
 * registry.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Window placement, DPI scaling and installed-program checks on the Windows desktop.
    /// </summary>
    public static class WindowsUtils
    {
        /// <summary>
        /// Both stay null until ensureDpi runs and are set together, so checking dpiX alone shows
        /// whether both are ready.
        /// </summary>
        private static float? dpiX, dpiY;

        /// <summary>Screen pixels to WPF device-independent units (1/96 inch).</summary>
        public static double ApplyDpiScaleX(double pixels)
        {
            ensureDpi();
            // At 144 DPI, 300 pixels give 300 * 96 / 144 = 200 units; at 96 DPI the value comes
            // back unchanged.
            return pixels * 96.0 / dpiX.Value;
        }

        public static double ApplyDpiScaleY(double pixels)
        {
            ensureDpi();
            return pixels * 96.0 / dpiY.Value;
        }

        /// <summary>
        /// Graphics.FromHwnd(IntPtr.Zero) measures the desktop's DPI. The values are kept for the
        /// life of the process, so a DPI change made later is not picked up.
        /// </summary>
        private static void ensureDpi()
        {
            if (dpiX.HasValue) return;
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                dpiX = graphics.DpiX;
                dpiY = graphics.DpiY;
            }
        }

        public static void MoveWindow(Form form, int x, int y, int width, int height)
        {
            MoveWindow(form, new Rectangle(x, y, width, height));
        }

        public static void MoveWindow(Form form, Rectangle bounds)
        {
            form.Bounds = bounds;
        }

        public static void ShowWindowWithoutStealingFocus(Control control)
        {
            control.Visible = true;
        }

        public static void BringWindowToFrontWithoutStealingFocus(Control control)
        {
            control.BringToFront();
        }

        public static void ShowWindowAndBringToFrontWithoutStealingFocus(Form form)
        {
            ShowWindowWithoutStealingFocus(form);
            BringWindowToFrontWithoutStealingFocus(form);
        }

        public static void ShowWindowAndBringToFrontWithoutStealingFocus(Form form, Rectangle bounds)
        {
            // The bounds are set before the window is shown, so it appears at its new place and
            // size.
            MoveWindow(form, bounds);
            ShowWindowAndBringToFrontWithoutStealingFocus(form);
        }

        /// <summary>Puts window just behind front: window comes forward, then front over it.</summary>
        public static void BringForwardsToBeJustBehind(Control window, Control front)
        {
            window.BringToFront();
            front.BringToFront();
        }

        /// <summary>Shows or hides the Windows taskbar; there is none to change elsewhere.</summary>
        public static void SetTaskBarVisible(bool visible)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
            // Shell_TrayWnd is the taskbar's window class; FindWindow gives IntPtr.Zero when no
            // such window exists, and nothing is changed then.
            IntPtr taskBar = FindWindow("Shell_TrayWnd", null);
            if (taskBar != IntPtr.Zero)
                ShowWindow(taskBar, visible ? SW_SHOW : SW_HIDE);
        }

        /// <summary>
        /// True when a program whose display name starts with applicationName is listed among the
        /// installed programs (both registry views).
        /// </summary>
        public static bool IsApplictionInstalled(string applicationName)
        {
            const string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            // The 64-bit view is searched first, then the 32-bit one, because on 64-bit Windows
            // 32-bit programs register under a separate branch; a match in either returns true at
            // once.
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (var key = baseKey.OpenSubKey(uninstallKey))
                {
                    if (key == null) continue;
                    foreach (var name in key.GetSubKeyNames())
                    {
                        using (var program = key.OpenSubKey(name))
                        {
                            // Entries without a string DisplayName are skipped. The prefix test
                            // ignores case, so "viewer" matches "Viewer Pro 2".
                            var displayName = program == null ? null : program.GetValue("DisplayName") as string;
                            if (displayName != null && displayName.StartsWith(applicationName, StringComparison.OrdinalIgnoreCase))
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// SW_HIDE and SW_SHOW are the ShowWindow commands that hide and show a window.
        /// </summary>
        private const int SW_HIDE = 0, SW_SHOW = 5;
        [DllImport("user32.dll")] private static extern IntPtr FindWindow(string className, string windowName);
        [DllImport("user32.dll")] private static extern bool ShowWindow(IntPtr window, int command);
    }
}
