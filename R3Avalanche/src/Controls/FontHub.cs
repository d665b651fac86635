using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls {

	// Font controller: maps font keys to font families, loading embedded
	// font data from memory into private font collections.
	public class FontHub {

		/// <summary>
		/// Holds both embedded and system families. privateFontCollections holds only the embedded
		/// ones, so IsFontKnown is true only for those.
		/// </summary>
		private Dictionary<string,FontFamily> fontFamilies = new Dictionary<string, FontFamily>();
		
		private Dictionary<string, PrivateFontCollection> privateFontCollections = 
			new Dictionary<string, PrivateFontCollection>();

		// Font data handed to the collections; it must stay allocated while they are in use.
		private List<IntPtr> fontDataPointers = new List<IntPtr>();
		
		
		/// <summary>
		/// Constructing the shared instance loads the two embedded fonts.
		/// </summary>
		public static FontHub MainInstance = new FontHub();
		
		public FontHub() {
			this.AddKnownFont("avst", ControlsResources.AvST_Regular);
			this.AddKnownFont("avsymbols", ControlsResources.AvST_Symbols);
		}
		
		/// <summary>
		/// An unknown key throws KeyNotFoundException. The three-argument overload instead falls
		/// back to an installed family of that name.
		/// </summary>
		public Font GetFont(string font_name, float font_size) {
			return new Font(this.fontFamilies[font_name], font_size);
		}
		
		public Font GetFont(string font_name, float font_size, FontStyle fontStyle) {

			// Caches a system family under its own name. FontFamily throws ArgumentException when
			// no such family is installed.
			if(!this.fontFamilies.ContainsKey(font_name))
				this.fontFamilies[font_name] = new FontFamily(font_name);

			return new Font(this.fontFamilies[font_name], font_size, fontStyle);

		}

		public void AddKnownFont(string font_name, byte[] font_data) {

			try {
				PrivateFontCollection collection = new PrivateFontCollection();
				IntPtr pointerToFontData = Marshal.AllocCoTaskMem(font_data.Length);
				Marshal.Copy(font_data, 0, pointerToFontData, font_data.Length);
				collection.AddMemoryFont(pointerToFontData, font_data.Length);

				// Keep the font data allocated for as long as the collection is used.
				this.fontDataPointers.Add(pointerToFontData);
                
				// Map with provided key:
				this.fontFamilies[font_name] = collection.Families[0];
				// Keeps the collection referenced next to the family taken from it.
				this.privateFontCollections[font_name] = collection;

			}
			catch(FileNotFoundException exc) {
				// Only FileNotFoundException is reported here; other failures propagate.
				Utilities.ShowError(exc.Message);
			}
		}

		public IList<string> KnownFonts {
			get { return new List<string>(fontFamilies.Keys); }
		}

		/// <summary>
		/// The index follows the dictionary's key enumeration order.
		/// </summary>
		public string GetFontKeyAt(int font_index) { 
			if (font_index < fontFamilies.Count) {
				List<string> keys = new List<string>(fontFamilies.Keys);
				return keys[font_index];
			} else
				return null;
		}

		public bool IsFontKnown(string font_name) { 
			return privateFontCollections.ContainsKey(font_name);
		}

	}

}
