/*
 * Drives RestrictedAreaManager with a borderless ManagedForm that is shown on screen 0. Setting a
 * 40-pixel bottom padding pushes an overlapping window up until its bottom meets the reserved
 * edge, and its left side stays where it was. A WM_EXITSIZEMOVE passed to HandleWndProcEvent
 * repeats that correction but leaves the message unhandled. A maximise system command is marked
 * handled and fills the screen minus the reserved strip. The listener is attached before the
 * padding is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Apps;
using R3.Avalanche.Plugin;
using R3.Avalanche.Windows;
using Xunit;

namespace R3Avalanche.Tests.Plugin
{
    /// <summary>
    /// The simulated OS reserves the bottom of the screen for its taskbar; app windows, shown in a
    /// real window under Xvfb, are kept out of it.
    /// </summary>
    public class RestrictedAreaManagerTests
    {
        /// <summary>
        /// These are the standard Win32 values for the system-command and end-of-move messages, and
        /// for the maximise command carried in wParam.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_EXITSIZEMOVE = 0x0232;
        private const int SC_MAXIMIZE = 0xF030;
        /// <summary>
        /// Only the bottom edge is reserved, 40 pixels of it.
        /// </summary>
        private static readonly Padding taskbar = new Padding(0, 0, 0, 40);

        [Fact]
        public void AWindowInTheReservedTaskbarArea_IsMovedOut_AndAMaximisedWindowLeavesTheTaskbarFree()
        {
            var screenBounds = new ScreenBoundProvider();
            using (var manager = new RestrictedAreaManager(screenBounds))
            using (var window = new ManagedForm { StartPosition = FormStartPosition.Manual, FormBorderStyle = FormBorderStyle.None })
            {
                Rectangle screen = screenBounds.GetScreenBounds(0);
                window.Show();
                // The window's bottom sits 10 pixels above the screen bottom, inside the strip.
                // For a 768-high screen it spans 708 to 758, while the reserved area starts at
                // 728.
                window.SetBounds(screen.Left + 10, screen.Bottom - 60, 200, 50);
                window.AttachWndProcEventListener(manager);

                manager.SetReservedScreenPadding(0, taskbar);
                // Pending messages are pumped before the bounds are checked.
                Application.DoEvents();
                // In the 768 example the bottom moves from 758 up to 728, and the height stays 50.
                Assert.Equal(screen.Bottom - taskbar.Bottom, window.Bottom);
                Assert.Equal(screen.Left + 10, window.Left);

                // Dragged back over the taskbar: put back when the move ends.
                window.SetBounds(window.Left, screen.Bottom - 30, 200, 50);
                var endOfMove = new WindowMessageData(WM_EXITSIZEMOVE, IntPtr.Zero, IntPtr.Zero);
                bool handled = false;
                // handled starts false and goes in by ref. A move-end correction leaves it false,
                // so other listeners still see the message.
                manager.HandleWndProcEvent(window, ref endOfMove, ref handled);
                Assert.Equal(screen.Bottom - taskbar.Bottom, window.Bottom);
                Assert.False(handled);

                var maximise = new WindowMessageData(WM_SYSCOMMAND, new IntPtr(SC_MAXIMIZE), IntPtr.Zero);
                manager.HandleWndProcEvent(window, ref maximise, ref handled);
                // The same flag is reused. It now reads true, meaning the manager took over the
                // maximise.
                Assert.True(handled);
                // For a 1024x768 screen at the origin this is (0, 0, 1024, 728).
                Assert.Equal(new Rectangle(screen.Left, screen.Top, screen.Width, screen.Height - taskbar.Bottom), window.Bounds);
            }
        }
    }
}
