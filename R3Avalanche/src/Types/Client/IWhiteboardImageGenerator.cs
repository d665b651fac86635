/*
 * Renders a WhiteboardSnapShot to a WPF RenderTargetBitmap at a given size and converts bitmaps to
 * System.Drawing images; Size is written out in full because both namespaces are imported.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;

namespace R3.Avalanche.Types.Client
{
    public interface IWhiteboardImageGenerator
    {
        int DotsPerInch { get; }

        IDisplayNameLookup DisplayNameLookup { get; set; }

        RenderTargetBitmap GetBitmapFromSnapShot(WhiteboardSnapShot snapShot, System.Windows.Size size);

        Image GetImageFromRenderTargetBitmap(RenderTargetBitmap bitmap);

        Image GetImageFromSnapShot(WhiteboardSnapShot snapShot, System.Windows.Size size);
    }
}
