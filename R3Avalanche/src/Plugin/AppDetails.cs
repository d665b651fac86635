using System;

using System.Drawing;
using System.IO;

namespace R3.Avalanche.Plugin
{
	/// <summary>
	/// Describes an application that can be launched.
	/// </summary>

	[Serializable]
	public class AppDetails : IComparable<AppDetails>
	{
		/// <summary>
		/// Icon is held as JPEG bytes rather than as an Image, and every AppIcon read decodes a new
		/// Image from them.
		/// </summary>
		private byte[] icon;

		
		/// <summary>
		/// Creates a new instance of the <see cref="AppDetails"/> class.
		/// </summary>
		public static AppDetails CreateWindowsAppDetails(string appName, string menuName, Image icon)
		{
			return new AppDetails(appName, menuName, icon) { startupType = AppStartUpType.Windows };
		}

		/// <summary>
		/// Creates a new instance of the <see cref="AppDetails"/> class.
		/// </summary>
		public static AppDetails CreateWebAppDetails(string appName, string menuName, Image icon, string startupURL)
		{
			// The initializer runs after the private constructor, so Browser replaces its Windows
			// default.
			return new AppDetails(appName, menuName, icon) { startupType = AppStartUpType.Browser, startupURL = startupURL };
		}

		private AppDetails(string appName, string menuName, Image icon)
		{
			this.appName = appName;
			this.menuName = menuName;
			// A null icon leaves the field null, and AppIcon then returns null.
			if (icon != null)
				this.icon = getImageDataFromBitmap(icon);

			availableInStartMenu = true;
			availableInMyApplications = true;
			startupType = AppStartUpType.Windows;
		}


		private string appName = "";
		/// <summary>
		///     Returns the name of the applications (which must be unique).
		///     Example names "PPRZ", "MISP", "EYETRACKUNIMATIC", "EYETRACKEYEBOX2", "PILOT" etc.
		/// </summary>
		public string AppName
		{
			get { return appName; }
			set { appName = value; }
		}

		private string menuName = "";
		/// <summary>
		///     Returns a name of the applications, suitable for display to a user.
		///     Examples: "Procedural Trainer (PPRZ)", "IFR Procedural Trainer (PPRZ - IFR Stage)" 
		/// </summary>
		public string AppMenuName
		{
			get { return menuName; }
			set { menuName = value; }
		}

		/// <summary>
		///     Returns an image for this application, suitable for display to a user.
		/// </summary>
		public Image AppIcon
		{
			get
			{
				if (icon == null)
					return null;

				return getBitmapFromImageData(icon);
			}
			set
			{
				// Null clears the icon. Any other image is re-encoded as JPEG, so transparency is
				// lost and quality may drop.
				if ( value == null )
				{
					icon = null;
					return;
				}

				var bytes = getImageDataFromBitmap(value);
				icon = bytes;
			}
		}

		/// <summary>
		///     Returns TRUE if the application is available in this context, 
		///     from the start menu. If this is FALSE, you will normally find that the <see cref="AvailableInMyApplications"/>
		///     property is FALSE also.	
		/// </summary>
		private bool availableInStartMenu = true;
		public bool AvailableInStartMenu
		{
			get { return availableInStartMenu; }
			set { availableInStartMenu = value; }
		}

		/// <summary>
		///     You should return FALSE if the module is going to present absolutely everything
		///     to the user in the form of a user interface, including the ability to launch
		///     / terminate, and provide options etc.  This is often the case for web-based apps.
		/// </summary>
		private bool availableInMyApplications = true;
		public bool AvailableInMyApplications
		{
			get { return availableInMyApplications; }
			set { availableInMyApplications = value; }
		}

		private AppStartUpType startupType;
		/// <summary>
		///     Returns the type of application being launched.
		/// </summary>
		public AppStartUpType StartupType
		{
			get { return startupType; }
		}

		private  string startupURL = "";
		/// <summary>
		///     Returns the URL to be used by the IOF to launch the application.
		///     
		///     This property is not relevant for APP_STARTUP_TYPE_WINDOWS, 
		///     as the IOF locates / launches these applications by the AppName set
		///     earlier.
		/// </summary>
		public string StartupURL
		{
			get { return startupURL; }
			set { startupURL = value; }
		}

		/// <summary>
		/// Culture-sensitive comparison of menu names, and a null menu name sorts first. other must
		/// not be null.
		/// </summary>
		public int CompareTo(AppDetails other)
		{
			return string.Compare(menuName, other.menuName);
		}


		public string FriendlyName
		{
			get
			{
				string appName = this.appName;
				string menuName = this.menuName;
				return getFriendlyName(appName, menuName);
			}
		}

		/// <summary>
		/// Example: menu "Procedural Trainer" with app "PPRZ" gives "Procedural Trainer (PPRZ)". An
		/// empty menu name, or one equal to the app name, gives just the app name.
		/// </summary>
		private static string getFriendlyName(string app_name, string menu_name)
		{
			if (string.IsNullOrEmpty(menu_name))
				return app_name;

			if (app_name == menu_name)
				return app_name;

			return string.Format("{0} ({1})", menu_name, app_name);
		}

	
		/// <summary>
		/// Menu name when set, otherwise app name. Unlike FriendlyName, this never shows both.
		/// </summary>
		public override string ToString()
		{
			if (!string.IsNullOrEmpty(menuName))
				return menuName;

			return appName;
		}

		private static byte[] getImageDataFromBitmap(Image image)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// Always JPEG, whatever the source image's format.
				image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
				return stream.ToArray();
			}
		}

		private static Image getBitmapFromImageData(byte[] data)
		{
			// The stream is not disposed because GDI+ needs it open for as long as the returned
			// Image lives.
			return Image.FromStream(new MemoryStream(data));
		}
	}

}
