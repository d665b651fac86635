/*
 * Draws one of up to four images for a button state at a given point. Every image is drawn at the
 * up image's size, or at 16x16 when there is no up image, so all states line up. Down and over
 * fall back to the up image, and disabled falls back to a half-transparent copy of it. With no up
 * image, the up, down and over painters draw nothing.
 */
namespace R3.Avalanche.Plugin.UI
{
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.ComponentModel;

	[DesignerCategory("Code")]
	public class ButtonGlyph : System.ComponentModel.Component
	{
		public ButtonGlyph()
		{
			_transparent = true;
		}

		/// <summary>
		/// Size comes from the up image alone; for example, with a 24x24 up image, a 32x32 down
		/// image is drawn scaled to 24x24.
		/// </summary>
		public int Height { get { return _upImage == null ? 16 : _upImage.Height; } }
		public int Width { get { return _upImage == null ? 16 : _upImage.Width; } }


		private void paintImageTo(Graphics g, int x, int y, Image pic)
		{
            g.DrawImage(pic, x, y, Width, Height);
		}

		private void paintImageFadedTo(Graphics g, int x, int y, Image pic)
		{
			drawImageFaded(g, x, y, Width, Height, pic, 0.5f);
		}

		/// <summary>
		/// The matrix keeps RGB unchanged and multiplies alpha by fade, so with 0.5 an opaque pixel
		/// (alpha 255) is drawn at about 128. The source rectangle reuses w and h, so pixels are
		/// copied 1:1 from the image's top-left corner; callers pass the up image's own size.
		/// </summary>
		private static void drawImageFaded(Graphics g, int x, int y, int w, int h, Image pic, float fade)
		{
			// Create a graphic from the picture source given
			ColorMatrix matrixItem = new ColorMatrix(new float[][]{
																			new float[]{1f,0,0,0,0},
																			new float[]{0,1f,0,0,0},
																			new float[]{0,0,1f,0,0},
																			new float[]{0,0,0,fade,0},
																			new float[]{0,0,0,0,1}});
			ImageAttributes attributes = new ImageAttributes();
			attributes.SetColorMatrix(matrixItem, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

			g.DrawImage(pic,
					new Rectangle(x, y, w, h), 
					0, 0, 
					w, h, 
					GraphicsUnit.Pixel, 
					attributes);
		}

		/// <summary>
		/// Precedence: an explicit disabled image first, then the faded up image, otherwise nothing
		/// is drawn.
		/// </summary>
		public void PaintDisabledTo(Graphics g, int x, int y)
		{
			if (_disabledImage != null)
				paintImageTo(g, x, y, _disabledImage);
			else if (_upImage != null)
				paintImageFadedTo(g, x, y, _upImage);
		}

		public void PaintDownTo(Graphics g, int x, int y)
		{
			if (_downImage != null)
				paintImageTo(g, x, y, _downImage);
			else
				PaintUpTo(g, x, y);
		}

		public void PaintOverTo(Graphics g, int x, int y)
		{
			if (_overImage != null)
				paintImageTo(g, x, y, _overImage);
			else
				PaintUpTo(g, x, y);
		}

		public void PaintUpTo(Graphics g, int x, int y)
		{
			if (_upImage != null)
				paintImageTo(g, x, y, _upImage);
		}

		private void pictureChanged()
		{
		}

		private Image _downImage;
		private Image _upImage;
		private Image _disabledImage;
		private Image _overImage;

		public Image DisabledImage
		{
			get { return _disabledImage; }
			set
			{
				_disabledImage = value;
				pictureChanged();
			}
		}

		public Image DownImage
		{
			get { return _downImage; }
			set
			{
				_downImage = value;
				pictureChanged();
			}
		}

		public Image OverImage
		{
			get { return _overImage; }
			set
			{
				_overImage = value;
				pictureChanged();
			}
		}

		public Image UpImage
		{
			get { return _upImage; }
			set
			{
				_upImage = value;
				pictureChanged();
			}
		}

		private bool _transparent;
		public bool Transparent
		{
			get { return _transparent; }
			set
			{
				_transparent = value;
				pictureChanged();
			}
		}
	}
}
