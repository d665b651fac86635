/*
 * Declares a subset of Windows Forms Control members: handle, parent, docking, bounds, size,
 * location, visibility, z-order, focus, refresh and disposal. This lets a control be passed around
 * behind this interface.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace R3.Avalanche.Types
{
    public interface IGuiControl
    {
        IntPtr Handle { get; }
        Control Parent { get; set; }
        DockStyle Dock { get; set; }
        int Top { get; }
        int Left { get; }
        int Width { get; }
        int Height { get; }
        void SetBounds(int x, int y, int width, int height);
        Size PreferredSize { get; }
        Size Size { get; set; }
        Point Location { get; set; }
        bool Visible { get; set; }

        void SendToBack();
        void BringToFront();
        bool Focus();
        void Refresh();
        void Dispose();
    }
}
