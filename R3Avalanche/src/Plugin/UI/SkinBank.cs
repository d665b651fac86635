using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Resources;

namespace R3.Avalanche.Plugin.UI {
	/// <summary>
	/// Bank that can be used to share Skins across multiple windows.
	/// </summary>
	public class SkinBank {
		#region Member variables

		/// <summary>
		/// Cached skins are kept for the life of the process and shared by every caller, so
		/// changing one alters it everywhere.
		/// </summary>
		private static Hashtable skins = new Hashtable();
		private static Hashtable buttonSkins = new Hashtable();
		private static ResourceManager resources = new ResourceManager("R3.Avalanche.Plugin.UI.SkinBank", typeof(SkinBank).Assembly);
		#endregion

		#region Requests

		/// <summary>
		/// First it looks inside the Hashtable.
		/// If required value is not found, fetch it from embedded resource file. 
		/// If the value is not available in any of both, returns false; otherwise, true.
		/// </summary>
		public static bool RetrieveSkinByID(string id, ref Skin found) {
			// look for in HashTable
			if (skins.ContainsKey(id)) {
				found = (Skin)skins[id];
				return true;
			}
			// look for in resource
			object resource = resources.GetObject(id);
			if (resource is Bitmap) {
				Bitmap img = (Bitmap)resource;
				Skin skin = new Skin();
				skin.TopBorder = 24;
				skin.BottomBorder = 16;
				skin.LeftBorder = 16;
				skin.RightBorder = 16;
				// The image is assigned last; each border setter rebuilds, but nothing is sliced
				// until an image exists.
				skin.MainImage = img;
				skins[id] = skin;
				found = skin;
				return true;
			}
			// not found
			else
				return false;
		}

		/// <summary>
		/// First it looks inside the Hashtable.
		/// If required value is not found, fetch it from embedded resource file. 
		/// If the value is not available in any of both, returns false; otherwise, true.
		/// </summary>
		public static bool RetrieveButtonSkinById(string id, ref ButtonSkin found) {
			// look for in HashTable
			if (buttonSkins.ContainsKey(id)) {
				found = (ButtonSkin)buttonSkins[id];
				return true;
			}
			// look for in resource
			object resourceUp = resources.GetObject(id + "Up");
			if (resourceUp is Bitmap) {
				Bitmap imgUP = (Bitmap)resourceUp;
				ButtonSkin skin = new ButtonSkin();
				skin.TopBorder = 6;
				skin.BottomBorder = 6;
				skin.LeftBorder = 6;
				skin.RightBorder = 6;
				skin.UpImage = imgUP;
				// Cached before the optional state images are attached; the skin is the same
				// object, so those images still reach the cached entry.
				buttonSkins[id] = skin;

				object imgDown = resources.GetObject(id + "Down");
				object imgOver = resources.GetObject(id + "Over");
				object imgDisabled = resources.GetObject(id + "Disabled");

				if (imgDown is Bitmap)
					skin.DownImage = (Bitmap)imgDown;
				if (imgOver is Bitmap)
					skin.OverImage = (Bitmap)imgOver;
				if (imgDisabled is Bitmap)
					skin.DisabledImage = (Bitmap)imgDisabled;
				found = skin;
				return true;
			}
			// not found
			else
				return false;
		}

		#endregion
	}
}
