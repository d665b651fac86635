/*
 * Keeps windows inside the allowed area of the screen under their centre. That area is the
 * screen's bounds less a padding reserved per screen index. Forms join through the window event
 * listener, and HandleWndProcEvent refits or resizes the sender when a drag or resize ends or a
 * maximise command arrives. Changing a screen's padding refits the registered forms at once. One
 * lock guards the padding table and the form list, and it is never held while a window is moved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Types;
using R3.Avalanche.Windows;

namespace R3.Avalanche.Apps
{
    /// <summary>
    /// Keeps app windows out of the screen areas that the simulated OS reserves (its taskbar):
    /// a window moved or sized into them is put back inside, and a maximised window fills only
    /// what is left of its screen. Created inside a plugin's AppDomain, so it is passed by
    /// reference.
    /// </summary>
    public class RestrictedAreaManager : MarshalByRefObjectPersistent, IManagedWindowEventListener, IDisposable
    {
        /// <summary>
        /// These are standard Win32 message and command values.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_EXITSIZEMOVE = 0x0232;
        private const int SC_MAXIMIZE = 0xF030;

        private readonly IScreenBoundProvider screenBoundProvider;
        /// <summary>
        /// Padding per screen index. A screen with no entry reserves nothing, so its allowed area
        /// is its full bounds.
        /// </summary>
        private readonly Dictionary<int, Padding> reservedPaddings = new Dictionary<int, Padding>();
        private readonly List<IManagedForm> forms = new List<IManagedForm>();
        private readonly object sync = new object();

        public RestrictedAreaManager(IScreenBoundProvider screenBoundProvider)
        {
            this.screenBoundProvider = screenBoundProvider;
        }

        /// <summary>
        /// Reserves the padding of one screen and puts every registered window on it back inside.
        /// </summary>
        public void SetReservedScreenPadding(int user_screen_index, Padding padding)
        {
            IManagedForm[] registered;
            lock (sync)
            {
                reservedPaddings[user_screen_index] = padding;
                // The forms are copied under the lock and moved after it is released. Only windows
                // in the normal state are refitted; minimised and maximised ones are left alone.
                registered = forms.ToArray();
            }

            foreach (var form in registered)
            {
                if (!form.IsDisposed && form.WindowState == FormWindowState.Normal)
                {
                    keepInsideAllowedArea(form);
                }
            }
        }

        /// <summary>
        /// The part of a screen that windows may use: its bounds less the reserved padding.
        /// </summary>
        public Rectangle GetAllowedArea(int screen_index)
        {
            Rectangle bounds = screenBoundProvider.GetScreenBounds(screen_index);
            Padding padding;
            lock (sync)
            {
                if (!reservedPaddings.TryGetValue(screen_index, out padding))
                {
                    return bounds;
                }
            }
            // Example: bounds 0,0,1920,1080 with a bottom padding of 40 give 0,0,1920,1040. Width
            // and height stop at 0 when the padding is larger than the screen.
            return new Rectangle(bounds.Left + padding.Left, bounds.Top + padding.Top,
                Math.Max(0, bounds.Width - padding.Horizontal), Math.Max(0, bounds.Height - padding.Vertical));
        }

        public void ClearAllDisposedObject()
        {
            lock (sync)
            {
                forms.RemoveAll(form => form.IsDisposed);
            }
        }

        #region IManagedWindowEventListener Members

        public void RegisterForm(IManagedForm form)
        {
            lock (sync)
            {
                // Registering a form twice keeps a single entry.
                if (!forms.Contains(form))
                {
                    forms.Add(form);
                }
            }
        }

        public void UnregisterForm(IManagedForm form)
        {
            lock (sync)
            {
                forms.Remove(form);
            }
        }

        public void HandleWndProcEvent(IManagedForm sender, ref WindowMessageData m, ref bool isHandled)
        {
            if (m.Msg == WM_EXITSIZEMOVE)
            {
                // WM_EXITSIZEMOVE comes once, when the user ends a drag or resize, so the window
                // is refitted at the end rather than at each step.
                keepInsideAllowedArea(sender);
            }
            else if (m.Msg == WM_SYSCOMMAND && (m.WParam.ToInt64() & 0xFFF0) == SC_MAXIMIZE)
            {
                // Windows uses the low four bits of a system command's WParam, hence the 0xFFF0
                // mask. The maximise is done here instead: the window gets the whole allowed area,
                // and the message is marked handled.
                Rectangle area = GetAllowedArea(screenBoundProvider.GetScreenIndex(centreOf(sender)));
                sender.SetBounds(area.X, area.Y, area.Width, area.Height);
                isHandled = true;
            }
        }

        #endregion

        private void keepInsideAllowedArea(IManagedForm form)
        {
            Rectangle area = GetAllowedArea(screenBoundProvider.GetScreenIndex(centreOf(form)));

            // The size shrinks to fit the area first, then the position is clamped. Example: area
            // 0,0,1920,1040 and a 400x300 window at 1800,900 give left min(1800, 1520) = 1520 and
            // top min(900, 740) = 740.
            int width = Math.Min(form.Width, area.Width);
            int height = Math.Min(form.Height, area.Height);
            int left = Math.Max(area.Left, Math.Min(form.Left, area.Right - width));
            int top = Math.Max(area.Top, Math.Min(form.Top, area.Bottom - height));

            // SetBounds is called only when a bound actually changes.
            if (left != form.Left || top != form.Top || width != form.Width || height != form.Height)
            {
                form.SetBounds(left, top, width, height);
            }
        }

        private static Point centreOf(IManagedForm form)
        {
            // The centre picks the screen, so a window spanning two screens is fitted to the one
            // holding its middle.
            return new Point(form.Left + form.Width / 2, form.Top + form.Height / 2);
        }

        public void Dispose()
        {
            lock (sync)
            {
                // After this no form is tracked, and every screen's allowed area is its full
                // bounds.
                forms.Clear();
                reservedPaddings.Clear();
            }
        }
    }
}
