/*
 * Draws a resizable frame from one source image by cutting it into a three-by-three grid with four
 * border widths. Each grid piece is cached as its own bitmap. The cache is rebuilt whenever the
 * image or a border changes, and nothing is drawn while no image is set. PaintTo keeps the borders
 * at their set widths and stretches the middle pieces to fill the target. PaintInverseTo keeps the
 * centre at its source size and shares the rest among the borders. The two GetCenterRegion methods
 * repeat each layout's arithmetic to report where the centre lands.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace R3.Avalanche.Plugin.UI {
	/// <summary>
	/// An object in this class defines a generic skin for square controls - e.g. buttons and panels.
	/// </summary>
	[DesignerCategory("Code")]
	public class Skin : Component {
		#region Constructors

		/// <summary>
		/// With no image set, the borders default to 10, painting draws nothing and Size reports 24
		/// by 24.
		/// </summary>
		public Skin() { }

		public Skin(Image image, int leftBorder, int topBorder, int rightBorder, int bottomBorder) {
			this.mainImg = image;
			this.leftBorder = leftBorder;
			this.topBorder = topBorder;
			this.rightBorder = rightBorder;
			this.bottomBorder = bottomBorder;
			// Slices the image once, after all four borders are assigned.
			rebuild_skin();
		}

		#endregion

		#region Member variables

		/// <summary>
		/// mainImg is the whole source; the other nine hold its cached slices and are null for any
		/// slice with no area.
		/// </summary>
		Image mainImg,
			topLeftImg,
			topImg,
			topRightImg,
			leftImg,
			centreImg,
			rightImg,
			bottomLeftImg,
			bottomImg,
			bottomRightImg;

		/// <summary>
		/// Border widths are source-image pixels and also the drawn sizes in PaintTo.
		/// </summary>
		int leftBorder = 10;
		int rightBorder = 10;
		int topBorder = 10;
		int bottomBorder = 10;

		#endregion

		#region Properties

		[DefaultValue("10")]
		public int TopBorder {
			get { return topBorder; }
			set {
				topBorder = value;
				// Each border setter re-slices at once. Setting the borders before MainImage, as
				// SkinBank does, costs little, because rebuild_skin returns early while no image
				// is set.
				rebuild_skin();
			}
		}

		[DefaultValue("10")]
		public int BottomBorder {
			get { return bottomBorder; }
			set {
				bottomBorder = value;
				rebuild_skin();
			}
		}

		[DefaultValue("10")]
		public int LeftBorder {
			get { return leftBorder; }
			set {
				leftBorder = value;
				rebuild_skin();
			}
		}

		[DefaultValue("10")]
		public int RightBorder {
			get { return rightBorder; }
			set {
				rightBorder = value;
				rebuild_skin();
			}
		}

		public Size Size {
			get {
				if (mainImg != null)
					return new Size(mainImg.Width, mainImg.Height);
				return new Size(24, 24);
			}
		}

		public Image MainImage {
			get { return mainImg; }
			set {
				// the set method relays the new image into this class
				mainImg = value;
				rebuild_skin();
			}
		}

		#endregion

		#region Image processing

		/// <summary>
		/// Paint this skin using the supplied graphics object, into the supplied region.
		/// </summary>
		public void PaintTo(Graphics g, int x, int y, int w, int h) {
			if (mainImg != null) {
				Debug.Assert(g != null);
				// These settings stay on the caller's Graphics. Nearest-neighbour sampling with
				// half-pixel offset keeps stretched slices crisp and does not blend in
				// neighbouring pixels.
				g.PageUnit = GraphicsUnit.Pixel;
				g.CompositingMode = CompositingMode.SourceOver;
				g.PixelOffsetMode = PixelOffsetMode.Half;
				g.InterpolationMode = InterpolationMode.NearestNeighbor;

				// With w=100 and both side borders at 10, the centre is 80 wide. A target narrower
				// than the two borders gives a negative width.
				int centreWidth = w - leftBorder - rightBorder;
				int centreHeight = h - topBorder - bottomBorder;

				if (topLeftImg != null)
					g.DrawImage(topLeftImg, x, y, leftBorder, topBorder);
				if (topImg != null)
					g.DrawImage(topImg, x + leftBorder, y, centreWidth, topBorder);
				if (topRightImg != null)
					g.DrawImage(topRightImg, x + w - rightBorder, y, rightBorder, topBorder);
				if (leftImg != null)
					g.DrawImage(leftImg, x, y + topBorder, leftBorder, centreHeight);
				if (centreImg != null)
					// this is the only real scaling op
					g.DrawImage(centreImg, x + leftBorder, y + topBorder, centreWidth, centreHeight);
				if (rightImg != null)
					g.DrawImage(rightImg, x + w - rightBorder, y + topBorder, rightBorder, centreHeight);
				if (bottomLeftImg != null)
					g.DrawImage(bottomLeftImg, x, y + h - bottomBorder, leftBorder, bottomBorder);
				if (bottomImg != null)
					g.DrawImage(bottomImg, x + leftBorder, y + h - bottomBorder, centreWidth, bottomBorder);
				if (bottomRightImg != null)
					g.DrawImage(bottomRightImg, x + w - rightBorder, y + h - bottomBorder, rightBorder, bottomBorder);
			}
		}

		/// <summary>
		/// Paint this skin using the supplied graphics object, into the supplied region.
		/// Adjust corners dynamically to maintain larger centre region for buttons.
		/// </summary>
		public void PaintInverseTo(Graphics g, int x, int y, int w, int h) {
			if (mainImg != null) {
				Debug.Assert(g != null);
				g.PageUnit = GraphicsUnit.Pixel;
				g.CompositingMode = CompositingMode.SourceOver;
				g.PixelOffsetMode = PixelOffsetMode.Half;
				g.InterpolationMode = InterpolationMode.NearestNeighbor;

				// The centre keeps its source size, and the borders absorb the rest of the target.
				// For a 60-wide source with left 10 and right 20, the centre is 30. At w=100,
				// borderDeltaWidth is 70.
				int centreWidth = mainImg.Width - leftBorder - rightBorder;
				int centreHeight = mainImg.Height - topBorder - bottomBorder;
				int borderDeltaWidth = w - centreWidth;
				int borderDeltaHeight = h - centreHeight;
				double totalHorizontalBorder = (leftBorder + rightBorder);
				double totalVerticalBorder = (topBorder + bottomBorder);
				// Rounding the left and top down and the right and bottom up keeps the pieces
				// adding up to the target. In that example the left is floor(23.33)=23 and the
				// right is ceil(46.67)=47, and 23+30+47=100.
				int dynamicLeftBorder = (int)Math.Floor(borderDeltaWidth * (leftBorder / totalHorizontalBorder));
				int dynamicTopBorder = (int)Math.Floor(borderDeltaHeight * (topBorder / totalVerticalBorder));
				int dynamicRightBorder = (int)Math.Ceiling(borderDeltaWidth * (rightBorder / totalHorizontalBorder));
				int dynamicBottomBorder = (int)Math.Ceiling(borderDeltaHeight * (bottomBorder / totalVerticalBorder));

				if (topLeftImg != null)
					g.DrawImage(topLeftImg, x, y, dynamicLeftBorder, dynamicTopBorder);
				if (topImg != null)
					g.DrawImage(topImg, x + dynamicLeftBorder, y, centreWidth, dynamicTopBorder);
				if (topRightImg != null)
					g.DrawImage(topRightImg, x + w - dynamicRightBorder, y, dynamicRightBorder, dynamicTopBorder);
				if (leftImg != null)
					g.DrawImage(leftImg, x, y + dynamicTopBorder, dynamicLeftBorder, centreHeight);
				if (centreImg != null)
					// this is the only real scaling op
					g.DrawImage(centreImg, x + dynamicLeftBorder, y + dynamicTopBorder, centreWidth, centreHeight);
				if (rightImg != null)
					g.DrawImage(rightImg, x + w - dynamicRightBorder, y + dynamicTopBorder, dynamicRightBorder, centreHeight);
				if (bottomLeftImg != null)
					g.DrawImage(bottomLeftImg, x, y + h - dynamicBottomBorder, dynamicLeftBorder, dynamicBottomBorder);
				if (bottomImg != null)
					g.DrawImage(bottomImg, x + dynamicLeftBorder, y + h - dynamicBottomBorder, centreWidth, dynamicBottomBorder);
				if (bottomRightImg != null)
					g.DrawImage(bottomRightImg, x + w - dynamicRightBorder, y + h - dynamicBottomBorder, dynamicRightBorder, dynamicBottomBorder);
			}
		}

		/// <summary>
		/// Assuming the skin has been painted to this graphics object using the
		/// PaintTo method, this method says where the button centre segment was painted.
		/// </summary>
		public Rectangle GetCenterRegionForNormalStyle(int w, int h) {
			// Offsets are relative to the origin, so this matches PaintTo's centre only when it
			// was painted at x=0, y=0.
			if (mainImg != null) {
				int centreWidth = w - leftBorder - rightBorder;
				int centreHeight = h - topBorder - bottomBorder;
				return new Rectangle(leftBorder, topBorder, centreWidth, centreHeight);
			}
			return Rectangle.Empty;
		}

		public Rectangle GetCenterRegionForInverseStyle(int w, int h) {
			// Repeats PaintInverseTo's centre, top and left arithmetic, so both places must change
			// together.
			if (mainImg != null) {
				int centreWidth = mainImg.Width - leftBorder - rightBorder;
				int centreHeight = mainImg.Height - topBorder - bottomBorder;
				int borderDeltaWidth = w - centreWidth;
				int borderDeltaHeight = h - centreHeight;
				double totalHorizontalBorder = (leftBorder + rightBorder);
				double totalVerticalBorder = (topBorder + bottomBorder);
				int dynamicLeftBorder = (int)Math.Floor(borderDeltaWidth * (leftBorder / totalHorizontalBorder));
				int dynamicTopBorder = (int)Math.Floor(borderDeltaHeight * (topBorder / totalVerticalBorder));
				return new Rectangle(dynamicLeftBorder, dynamicTopBorder, centreWidth, centreHeight);
			}
			return Rectangle.Empty;
		}

		public override string ToString() {
			return "LB=" + leftBorder + " RB=" + rightBorder + " TB=" + topBorder + " BB=" + bottomBorder;
		}

		/// <summary>
		/// For a 60x50 source with borders of left 10, right 20, top 15 and bottom 5, the centre
		/// slice is 30x30 at (10,15), and the bottom-right slice is 20x5 at (40,45).
		/// </summary>
		protected void rebuild_skin() {
			// check in case the user is starting with an empty designer
			if (mainImg == null)
				return;

			// the small rectangles
			int centralWidth = mainImg.Width - leftBorder - rightBorder;
			// Borders larger than the image give a negative centre size. createSegment then stores
			// null for those slices, and both paint methods skip them.
			int centralHeight = mainImg.Height - topBorder - bottomBorder;
			Rectangle _topLeftRegion = new Rectangle(0, 0, leftBorder, topBorder);
			Rectangle _topRegion = new Rectangle(leftBorder, 0, centralWidth, topBorder);
			Rectangle _topRightRegion = new Rectangle(leftBorder + centralWidth, 0, rightBorder, topBorder);
			Rectangle _leftRegion = new Rectangle(0, topBorder, leftBorder, centralHeight);
			Rectangle _centreRegion = new Rectangle(leftBorder, topBorder, centralWidth, centralHeight);
			Rectangle _rightRegion = new Rectangle(leftBorder + centralWidth, topBorder, rightBorder, centralHeight);
			Rectangle _bottomLeftRegion = new Rectangle(0, topBorder + centralHeight, leftBorder, bottomBorder);
			Rectangle _bottomRegion = new Rectangle(leftBorder, topBorder + centralHeight, centralWidth, bottomBorder);
			Rectangle _bottomRightRegion = new Rectangle(leftBorder + centralWidth, topBorder + centralHeight, rightBorder, bottomBorder);

			// submit complete regions to make simple images ready for drawing
			createSegment(mainImg, _topLeftRegion, out topLeftImg);
			createSegment(mainImg, _topRegion, out topImg);
			createSegment(mainImg, _topRightRegion, out topRightImg);
			createSegment(mainImg, _leftRegion, out leftImg);
			createSegment(mainImg, _centreRegion, out centreImg);
			createSegment(mainImg, _rightRegion, out rightImg);
			createSegment(mainImg, _bottomLeftRegion, out bottomLeftImg);
			createSegment(mainImg, _bottomRegion, out bottomImg);
			createSegment(mainImg, _bottomRightRegion, out bottomRightImg);
		}

		/// <summary>
		/// Copies one region of the source 1:1 into a new bitmap of the same size, or yields null
		/// when the region has no positive width and height.
		/// </summary>
		static void createSegment(Image source, Rectangle region, out Image dest) {
			if ((region.Width > 0) && (region.Height > 0)) {
				dest = new Bitmap(region.Width, region.Height);
				Graphics g = Graphics.FromImage(dest);
				// Half-pixel offset keeps the copy aligned to the source pixels and avoids a
				// half-pixel shift.
				g.PixelOffsetMode = PixelOffsetMode.Half;
				Rectangle destRect = new Rectangle(0, 0, region.Width, region.Height);
				// The source rectangle is given in pixels, and the destination has the same size,
				// so no scaling happens.
				g.DrawImage(source, destRect, region.X, region.Y, region.Width, region.Height, GraphicsUnit.Pixel);
			}
			else
				dest = null;
		}

		#endregion
	}
}
