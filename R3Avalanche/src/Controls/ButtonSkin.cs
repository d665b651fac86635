/*
 * Holds one Skin per button state (up, over, down, disabled, focus) and routes image, border and
 * paint calls to them, so a skin button only chooses the state and calls the matching Paint
 * method. Each image property reads and writes the MainImage of its own skin. Border getters read
 * the up skin. Left and right border setters update four skins, leaving the focus skin out, while
 * top and bottom setters update all five.
 */
using System.Drawing;
using System.ComponentModel;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// A component that allows the user to select skins to use for each
	/// of the states of a button.  This is used as a delegate by skin
	/// buttons.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(true)]
	public class ButtonSkin : Component
	{
		/// <summary>
		/// All five skins are created by the constructor, so the accessors below dereference them
		/// without null checks.
		/// </summary>
		private Skin _upSkin, _overSkin, _downSkin, _disabledSkin, _focusSkin;

		public ButtonSkin()
		{
			_upSkin = new Skin();
			_overSkin = new Skin();
			_downSkin = new Skin();
			_disabledSkin = new Skin();
			_focusSkin = new Skin();
		}

		public Image UpImage { get { return _upSkin.MainImage; } set { _upSkin.MainImage = value; } }
		public Image OverImage { get { return _overSkin.MainImage; } set { _overSkin.MainImage = value; } }
		public Image DownImage { get { return _downSkin.MainImage; } set { _downSkin.MainImage = value; } }
		public Image DisabledImage { get { return _disabledSkin.MainImage; } set { _disabledSkin.MainImage = value; } }
		public Image FocusImage { get { return _focusSkin.MainImage; } set { _focusSkin.MainImage = value; } }

		/// <summary>
		/// The setter copies the value to the up, over, down and disabled skins only; the focus
		/// skin keeps its own left border.
		/// </summary>
		[DefaultValue("10")]
		public int LeftBorder
		{
			get
			{
				return _upSkin.LeftBorder;
			}
			set
			{
				_upSkin.LeftBorder = value;
				_overSkin.LeftBorder = value;
				_downSkin.LeftBorder = value;
				_disabledSkin.LeftBorder = value;
			}
		}

		/// <summary>
		/// As with LeftBorder, the focus skin is not updated here.
		/// </summary>
		[DefaultValue("10")]
		public int RightBorder
		{
			get
			{
				return _upSkin.RightBorder;
			}
			set
			{
				_upSkin.RightBorder = value;
				_overSkin.RightBorder = value;
				_downSkin.RightBorder = value;
				_disabledSkin.RightBorder = value;
			}
		}

		/// <summary>
		/// Unlike left and right, top and bottom borders are copied to all five skins, focus
		/// included.
		/// </summary>
		[DefaultValue("10")]
		public int TopBorder
		{
			get
			{
				return _upSkin.TopBorder;
			}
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
			get
			{
				return _upSkin.BottomBorder;
			}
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
		/// Reports the up skin's size; the 24 by 24 fallback is used only when that skin is null.
		/// </summary>
		public Size Size
		{
			get
			{
				if(_upSkin != null)
					return _upSkin.Size;
				return new Size(24, 24);
			}
		}

		/// <summary>
		/// Each Paint method stretches its state's skin into the rectangle x, y, w, h; the caller
		/// decides which state applies.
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
