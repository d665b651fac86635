using System.ComponentModel;
using System.Drawing;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// A component that allows the user to select an image to use for
	/// each of the states of a button.  This is used as a delegate by
	/// images buttons.
	/// </summary>
	[DesignerCategory("Code")]
	public class ButtonGlyph : Component
	{
		/// <summary>
		/// Each state image is optional; the Paint methods below fall back to the up image, so only
		/// UpImage is needed for all four states to draw.
		/// </summary>
		private Image _downImage, _upImage, _disabledImage, _overImage;
		private bool _transparent;

		public ButtonGlyph()
		{
			_transparent = true;
		}

		public int Height
		{
			get
			{
				// With no up image the glyph still reports 16x16, so layout keeps room for it.
				if(_upImage == null)
					return 16;
				return _upImage.Height;
			}
		}

		public int Width
		{
			get
			{
				if(_upImage == null)
					return 16;
				return _upImage.Width;
			}
		}

		/// <summary>
		/// Every state image is drawn at the up image's size, so a larger or smaller down, over or
		/// disabled image is scaled to match it.
		/// </summary>
		private void paintImageTo(Graphics g, int x, int y, Image pic)
		{
			//If the image is big or small, it is automatically resized, but it looks terrible, so let's always size it.
			g.DrawImage(pic, x, y, this.Width, this.Height);
		}

		private void paintImageFadedTo(Graphics g, int x, int y, Image pic)
		{
			//If the image is big or small, it is automatically resized, but it looks terrible, so let's always size it.
            AvUtils.DrawImageFaded(g, x, y, this.Width, this.Height, pic, 0.5F);
		}

		/// <summary>
		/// Without a disabled image the up image is drawn at half opacity; with neither image set
		/// nothing is painted.
		/// </summary>
		public void PaintDisabledTo(Graphics g, int x, int y)
		{
			if(_disabledImage != null)
				paintImageTo(g, x, y, _disabledImage);
			else if(_upImage != null)
				paintImageFadedTo(g, x, y, _upImage);
		}

		/// <summary>
		/// Down and over fall back to the up image, so an unset state looks like the normal button
		/// rather than blank.
		/// </summary>
		public void PaintDownTo(Graphics g, int x, int y)
		{
			if(_downImage != null)
				paintImageTo(g, x, y, _downImage);
			else
				PaintUpTo(g, x, y);
		}

		public void PaintOverTo(Graphics g, int x, int y)
		{
			if(_overImage != null)
				paintImageTo(g, x, y, _overImage);
			else
				PaintUpTo(g, x, y);
		}

		public void PaintUpTo(Graphics g, int x, int y)
		{
			if(_upImage != null)
				paintImageTo(g, x, y, _upImage);
		}

		private void pictureChanged()
		{
		}

		/// <summary>
		/// Image to be used for button's disabled state.  Assumed to be 16x16.
		/// </summary>
		public Image DisabledImage
		{
			get
			{
				return _disabledImage;
			}

			set
			{
				_disabledImage = value;
				pictureChanged();
			}
		}

		/// <summary>
		/// Image to be used for button's down state.  Assumed to be 16x16.
		/// </summary>
		public Image DownImage
		{
			get
			{
				return _downImage;
			}

			set
			{
				_downImage = value;
				pictureChanged();
			}
		}

		/// <summary>
		/// Image to be used for button's over state.  Assumed to be 16x16.
		/// </summary>
		public Image OverImage
		{
			get
			{
				return _overImage;
			}

			set
			{
				_overImage = value;
				pictureChanged();
			}
		}

		/// <summary>
		/// Image to be used for button's up state.  Assumed to be 16x16.
		/// </summary>
		public Image UpImage
		{
			get
			{
				return _upImage;
			}

			set
			{
				_upImage = value;
				pictureChanged();
			}
		}

		public bool Transparent
		{
			get
			{
				return _transparent;
			}

			set
			{
				_transparent = value;
				pictureChanged();
			}
		}
	}
}
