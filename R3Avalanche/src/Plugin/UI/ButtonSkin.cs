/*
 * Holds five Skin objects, one for each button state, and exposes each skin's main image and the
 * shared border widths as properties. Painting a state hands the target rectangle to that state's
 * skin. Border setters copy the value into several skins at once, while the getters read the up
 * skin only.
 */
using System.ComponentModel;
using System.Drawing;

namespace R3.Avalanche.Plugin.UI
{
	/// <summary>
	/// SkinnableButton uses a skin alot like AdvancedSkin, but does not necesarily resize the
	/// image so it can be stuffed in a toolbar and not stretch out, rather display at 16x16 or 24x24, much
	/// like a ButtonGlyph.
	/// </summary>
	[ToolboxItem(true)]
	[DesignerCategory("Code")]
	public class ButtonSkin : System.ComponentModel.Component
	{
		#region AutoGen Code
		private Skin _upSkin;
		private Skin _overSkin;
		private Skin _downSkin;
		private Skin _disabledSkin;
		private Skin _focusSkin;

		/// <summary>
		/// All five skins exist from construction, so every property and Paint method can
		/// dereference them directly.
		/// </summary>
		public ButtonSkin()
		{
			_upSkin = new Skin();
			_overSkin = new Skin();
			_downSkin = new Skin();
			_disabledSkin = new Skin();
			_focusSkin = new Skin();
		}
		#endregion

		public Image UpImage
		{
			get { return _upSkin.MainImage; }
			set { _upSkin.MainImage = value; }
		}

		public Image OverImage
		{
			get { return _overSkin.MainImage; }
			set { _overSkin.MainImage = value; }
		}

		public Image DownImage
		{
			get { return _downSkin.MainImage; }
			set { _downSkin.MainImage = value; }
		}

		public Image DisabledImage
		{
			get { return _disabledSkin.MainImage; }
			set { _disabledSkin.MainImage = value; }
		}

		public Image FocusImage
		{
			get { return _focusSkin.MainImage; }
			set { _focusSkin.MainImage = value; }
		}

		/// <summary>
		/// Left and right borders are copied to the up, over, down and disabled skins but not to
		/// the focus skin; the top and bottom setters below write all five.
		/// </summary>
		[DefaultValue("10")]
		public int LeftBorder
		{
			get { return _upSkin.LeftBorder; }
			set
			{
				_upSkin.LeftBorder = value;
				_overSkin.LeftBorder = value;
				_downSkin.LeftBorder = value;
				_disabledSkin.LeftBorder = value;
			}
		}

		[DefaultValue("10")]
		public int RightBorder
		{
			get { return _upSkin.RightBorder; }
			set
			{
				_upSkin.RightBorder = value;
				_overSkin.RightBorder = value;
				_downSkin.RightBorder = value;
				_disabledSkin.RightBorder = value;
			}
		}

		[DefaultValue("10")]
		public int TopBorder
		{
			get { return _upSkin.TopBorder; }
			set
			{
				_upSkin.TopBorder = value;
				_overSkin.TopBorder = value;
				_downSkin.TopBorder = value;
				_disabledSkin.TopBorder = value;
				_focusSkin.TopBorder = value;
			}
		}

		[DefaultValue("10")]
		public int BottomBorder
		{
			get { return _upSkin.BottomBorder; }
			set
			{
				_upSkin.BottomBorder = value;
				_overSkin.BottomBorder = value;
				_downSkin.BottomBorder = value;
				_disabledSkin.BottomBorder = value;
				_focusSkin.BottomBorder = value;
			}
		}


		/// <summary>
		/// Taken from the up skin only, with 24x24 returned when that skin is null.
		/// </summary>
		public Size Size
		{
			get { return _upSkin == null ? new Size(24, 24) : _upSkin.Size; }
		}

		/// <summary>
		/// Each Paint method passes the target rectangle unchanged to its state's skin; how the
		/// borders and image are laid out is decided in Skin.PaintTo.
		/// </summary>
		public void PaintUpTo(Graphics g, int x, int y, int w, int h)
		{
			_upSkin.PaintTo(g, x, y, w, h);
		}

		public void PaintDownTo(Graphics g, int x, int y, int w, int h)
		{
			_downSkin.PaintTo(g, x, y, w, h);
		}

		public void PaintOverTo(Graphics g, int x, int y, int w, int h)
		{
			_overSkin.PaintTo(g, x, y, w, h);
		}

		public void PaintDisabledTo(Graphics g, int x, int y, int w, int h)
		{
			_disabledSkin.PaintTo(g, x, y, w, h);
		}

		public void PaintFocusTo(Graphics g, int x, int y, int w, int h)
		{
			_focusSkin.PaintTo(g, x, y, w, h);
		}
	}
}
