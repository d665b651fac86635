/*
 * Holds the fixed set of images that the simulated desktop draws, each exposed through a read-only
 * property. Every bitmap is created once, empty and at a fixed pixel size, when the class is first
 * used, and the same instance is returned on every read.
 */
using System.Drawing;

namespace R3.Avalanche.SimApp
{
	/// <summary>
	/// The images of the simulated desktop: browser chrome, start button, taskbar and tray. The art
	/// is not shipped: each image is a blank placeholder of its size.
	/// </summary>
	internal static class SimAppResources
	{
		/// <summary>
		/// Each instance is shared by all callers, so drawing on one or disposing it changes it for
		/// every other user; a caller that needs to alter an image should copy it first.
		/// </summary>
		private static readonly Bitmap chromeBack = new Bitmap(24, 24);
		private static readonly Bitmap chromeForward = new Bitmap(24, 24);
		private static readonly Bitmap chromeHome = new Bitmap(24, 24);
		private static readonly Bitmap chromeRefresh = new Bitmap(24, 24);
		private static readonly Bitmap chromeStop = new Bitmap(24, 24);
		private static readonly Bitmap defaultAppIcon = new Bitmap(32, 32);
		private static readonly Bitmap helpNub = new Bitmap(16, 16);
		private static readonly Bitmap showAvalanche = new Bitmap(16, 16);
		/// <summary>
		/// The four start button states share one 56 by 30 size, so swapping between them keeps the
		/// same footprint.
		/// </summary>
		private static readonly Bitmap startButton_Down = new Bitmap(56, 30);
		private static readonly Bitmap startButton_Focus = new Bitmap(56, 30);
		private static readonly Bitmap startButton_Normal = new Bitmap(56, 30);
		private static readonly Bitmap startButton_Over = new Bitmap(56, 30);
		private static readonly Bitmap swapDisplays = new Bitmap(16, 16);
		/// <summary>
		/// These three strips share the start button's height of 30 pixels.
		/// </summary>
		private static readonly Bitmap sysTrayTile = new Bitmap(8, 30);
		/// <summary>
		/// The four taskbar button states share one 160 by 26 size, 4 pixels shorter than the
		/// 30-pixel strips.
		/// </summary>
		private static readonly Bitmap taskBarAppButton_Down = new Bitmap(160, 26);
		private static readonly Bitmap taskBarAppButton_Focus = new Bitmap(160, 26);
		private static readonly Bitmap taskBarAppButton_Normal = new Bitmap(160, 26);
		private static readonly Bitmap taskBarAppButton_Over = new Bitmap(160, 26);
		private static readonly Bitmap taskBarTile = new Bitmap(8, 30);
		private static readonly Bitmap taskBarToSysTrayGap = new Bitmap(8, 30);
		private static readonly Bitmap volumeIcon = new Bitmap(16, 16);
		/// <summary>
		/// Unlike the other fields, this one is exposed under a property whose name differs from
		/// the field's, busy_animation_21x21.
		/// </summary>
		private static readonly Bitmap busy_animation_21x21Image = new Bitmap(21, 21);

		/// <summary>
		/// Each property hands out the shared field itself, not a copy.
		/// </summary>
		internal static Bitmap ChromeBack { get { return chromeBack; } }
		internal static Bitmap ChromeForward { get { return chromeForward; } }
		internal static Bitmap ChromeHome { get { return chromeHome; } }
		internal static Bitmap ChromeRefresh { get { return chromeRefresh; } }
		internal static Bitmap ChromeStop { get { return chromeStop; } }
		internal static Bitmap DefaultAppIcon { get { return defaultAppIcon; } }
		internal static Bitmap HelpNub { get { return helpNub; } }
		internal static Bitmap ShowAvalanche { get { return showAvalanche; } }
		internal static Bitmap StartButton_Down { get { return startButton_Down; } }
		internal static Bitmap StartButton_Focus { get { return startButton_Focus; } }
		internal static Bitmap StartButton_Normal { get { return startButton_Normal; } }
		internal static Bitmap StartButton_Over { get { return startButton_Over; } }
		internal static Bitmap SwapDisplays { get { return swapDisplays; } }
		internal static Bitmap SysTrayTile { get { return sysTrayTile; } }
		internal static Bitmap TaskBarAppButton_Down { get { return taskBarAppButton_Down; } }
		internal static Bitmap TaskBarAppButton_Focus { get { return taskBarAppButton_Focus; } }
		internal static Bitmap TaskBarAppButton_Normal { get { return taskBarAppButton_Normal; } }
		internal static Bitmap TaskBarAppButton_Over { get { return taskBarAppButton_Over; } }
		internal static Bitmap TaskBarTile { get { return taskBarTile; } }
		internal static Bitmap TaskBarToSysTrayGap { get { return taskBarToSysTrayGap; } }
		internal static Bitmap VolumeIcon { get { return volumeIcon; } }
		internal static Bitmap busy_animation_21x21 { get { return busy_animation_21x21Image; } }
	}
}
