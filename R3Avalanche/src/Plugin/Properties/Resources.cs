using System.Drawing;

namespace R3.Avalanche.Plugin.Properties
{
	/// <summary>
	/// The plugin API's images. The art is not shipped: each image is a blank placeholder of its
	/// size.
	/// </summary>
	internal static class Resources
	{
		private static readonly Bitmap avalancheLogo16x16 = new Bitmap(16, 16);

		internal static Bitmap AvalancheLogo16x16
		{
			get { return avalancheLogo16x16; }
		}
	}
}
