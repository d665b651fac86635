using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace R3.Avalanche.Windows
{
    /// <summary>
    /// An interface for managed forms that can be used by an event listener
    /// to handle wndProc properly.
    /// </summary>
    public interface IManagedForm : ISynchronizeInvoke
    {
        /// <summary>
        /// Check before using Handle or invoking, since a disposed form can no longer take
        /// messages.
        /// </summary>
        bool IsDisposed { get; }
        System.IntPtr Handle { get; }
        Point Location { get; set; }
        Size Size { get; set; }
        FormWindowState WindowState { get; set; }
        int Width { get; }
        int Height { get; }
        int Left { get; }
        int Top { get; }
        int Right { get; }
        int Bottom { get; }

        /// <summary>
        /// Sets position and size in one call, unlike setting Location and Size separately.
        /// </summary>
        void SetBounds(int x, int y, int width, int height);

        /// <summary>
        /// Listeners attached here receive the form's low-level window messages through
        /// HandleWndProcEvent.
        /// </summary>
        void AttachWndProcEventListener(IManagedWindowEventListener listener);
        void DetachWndProcEventListener(IManagedWindowEventListener listener);
    }
}
