/*
 * Converts a WPF BitmapSource to a System.Drawing Image by BMP-encoding it as one frame into a
 * memory stream, then loading that stream.
 */
using System.Drawing;
using System.Windows.Media.Imaging;
using System.IO;

namespace R3.Avalanche.Plugin.Utils
{
	public static class GraphicsUtils
	{
		
		public static Image BitmapSourceToImage(BitmapSource icon)
		{
			MemoryStream ms = new MemoryStream();

			BmpBitmapEncoder encoder = new BmpBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(icon));
			encoder.Save(ms);
			ms.Flush();
			return Image.FromStream(ms);
		}

	}
}
