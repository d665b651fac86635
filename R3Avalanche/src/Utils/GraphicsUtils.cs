namespace R3.Avalanche.Utils
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.IO;
	using System.Reflection;
	using System.Windows.Forms;
	using R3.Avalanche.UI;

	using Graphics = System.Drawing.Graphics;

    /// <summary>
    /// Helper methods for common graphics functions.
    /// </summary>
    public class GraphicsUtils
	{
        static Color OFF_WHITE = Color.FromArgb(245, 250, 255);
        public static Color LIST_BACKING_GRADIENT_SHADOW         = Color.FromArgb(243, 243, 252);
        public static Color LIST_BACKING_GRADIENT_SHADOW_DARKER  = Color.FromArgb(235, 235, 245);
        public static Color LIST_HEADING_BACKING         = Color.FromArgb(178, 204, 238);
        public static Color LIST_HEADING_BACKING_SELECTED= Color.FromArgb(153, 180, 214);
        static Color HILITE_TOP_COLOR = Color.FromArgb(255, 244, 188);
        static Color HILITE_BOTTOM_COLOR = Color.FromArgb(228, 193, 81);
        static Color SOFTHEADER_TOP_COLOR = Color.FromArgb(221, 221, 235);
        static Color SOFTHEADER_BOTTOM_COLOR = Color.FromArgb(230, 230, 245);

        public static Color Darker(Color c, int amount)
		{
			return Color.FromArgb(c.A, Math.Max(c.R - amount, 0), Math.Max(c.G - amount, 0), Math.Max(c.B - amount, 0));
		}

		public static Color Lighter(Color c, int amount)
		{
			return Color.FromArgb(c.A, Math.Min(c.R + amount, 255), Math.Min(c.G + amount, 255), Math.Min(c.B + amount, 255));
		}

		public static Color DarkerBy(Color c, float percent)
		{
			// percent is a fraction. With 0.3, a channel of 200 becomes 140. Values beyond 0 and
			// 255 are clamped, and alpha is kept.
			return Color.FromArgb(c.A, (int)Math.Max(c.R * (1 - percent), 0), (int)Math.Max(c.G * (1 - percent), 0), (int)Math.Max(c.B * (1 - percent), 0));
		}

		public static Color LighterBy(Color c, float percent)
		{
			// With 0.25, a channel of 200 becomes 250, and 240 clamps to 255.
			return Color.FromArgb(c.A, (int)Math.Min(c.R * (1 + percent), 255), (int)Math.Min(c.G * (1 + percent), 255), (int)Math.Min(c.B * (1 + percent), 255));
		}

		/// <summary>
		/// Can be called from a ListView.DrawItem event handler to easily create an interleaving item background.
		/// </summary>
		/// <param name="itemEventArgs">The DrawItem event argument as passed to the subscriber.</param>
		public static void DrawListItemBackground(DrawItemEventArgs itemEventArgs)
		{
            DrawListItemBackground(itemEventArgs, true);
        }

        public static void DrawListItemBackground(DrawItemEventArgs itemEventArgs, bool showSelection)
        {
            // Even indexes are white and odd ones off-white. An Index of -1 gives -1 % 2 = -1, so
            // it gets off-white.
            Brush fillBrush = itemEventArgs.Index % 2 == 0 ? Brushes.White : BrushCache.GetBrushForColor(OFF_WHITE);
            DrawListItemBackground(itemEventArgs, fillBrush, showSelection);
        }

        public static void DrawListItemBackground(Graphics g, Rectangle b, Color color, bool selected, bool enabled)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Can be called from a ListView.DrawItem event handler to easily create an item background.
        /// </summary>
        /// <param name="itemEventArgs">The DrawItem event argument as passed to the subscriber.</param>
        /// <param name="fillBrush">The Brush to use for the non-selected fill color.</param>
        public static void DrawListItemBackground(DrawItemEventArgs itemEventArgs, Brush fillBrush, bool showSelection)
		{
			if ((itemEventArgs.State & DrawItemState.Selected) != 0 && showSelection)
			{
				fillBrush = Brushes.CornflowerBlue;
			}
			itemEventArgs.Graphics.FillRectangle(fillBrush, itemEventArgs.Bounds);
        }

		static void drawListItemBackground(DrawItemEventArgs args, object normalFill, object selectedFill, object disabledFill)
		{
			object fill = normalFill;
			if ((args.State & DrawItemState.Disabled) != 0)
			{
				fill = disabledFill;
			} 
			// Selected is tested after Disabled, so a selected disabled item gets the selected
			// fill. A null fill for the chosen state draws nothing.
			if ((args.State & DrawItemState.Selected) != 0)
			{
				fill = selectedFill;
			}
			Rectangle b = args.Bounds;
			Graphics g = args.Graphics;
			drawListItemBackground(fill, g, b);
		}

		private static void drawListItemBackground(object fill, Graphics g, Rectangle b)
		{
			if (fill == null)
				return;
            if (fill is Image)
            {
                Image fillImage = fill as Image;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                // The source rectangle skips the image's outer one-pixel border, so the stretched
                // edges come from interior pixels only. Half pixel offset is used for the stretch,
                // and the mode is then set back to Default rather than to the caller's previous
                // value.
                g.DrawImage(fillImage, new Rectangle(b.Left, b.Top, b.Width, b.Height), 
                        new Rectangle(1, 1, fillImage.Width - 2, fillImage.Height - 2),
                        GraphicsUnit.Pixel);
                g.PixelOffsetMode = PixelOffsetMode.Default;
            }
            else if (fill is Brush)
            {
                g.FillRectangle(fill as Brush, b);
            }
        }

        /// <summary>
        /// Can be called from a ListView.DrawItem event handler to easily create an item background. 
        /// </summary>
        /// <param name="args">The DrawItem event argument as passed to the subscriber.</param>
        /// <param name="normalImage">The image to draw when the item is not selected and has full focus.</param>
        /// <param name="selectedImage">The image to draw when the item is selected and the listview has full focus.</param>
        /// <param name="disabledImage">The image to draw when the control has been disabled.</param>
        public static void DrawListItemBackground(DrawItemEventArgs args, Image normalImage, Image selectedImage, Image disabledImage)
		{
			drawListItemBackground(args, normalImage, selectedImage, disabledImage);
		}

		/// <summary>
		/// Can be called from a ListView.DrawItem event handler to easily create an item background.
		/// </summary>
		/// <param name="args">The DrawItem event argument as passed to the subscriber.</param>
		/// <param name="normalBrush">The brush to use when the item is not selected and has full focus.</param>
		/// <param name="selectedImage">The image to draw when the item is selected and the listview has full focus.</param>
		/// <param name="disabledBrush">The brush to draw when the control has been disabled.</param>
		public static void DrawListItemBackground(DrawItemEventArgs args, Brush normalBrush, Image selectedImage, Brush disabledBrush)
		{
			drawListItemBackground(args, normalBrush, selectedImage, disabledBrush);
        }
		
		/// <summary>
		/// Can be called from a ListView.DrawItem event handler to easily create an item background.
		/// </summary>
		/// <remarks>level 0 gets the darker fill and level 1 gets the lighter fill.</remarks>
		/// <param name="itemEventArgs">The DrawItem event argument as passed to the subscriber.</param>
		public static void DrawHierarchyListItemBackground(DrawItemEventArgs itemEventArgs, int indentWidth, int level)
		{
			DrawHierarchyListItemBackground(itemEventArgs, indentWidth, level, Brushes.WhiteSmoke);
		}

        /// <param name="normalBrushes">The brushes to fill with for each level. 'level' specifies the index.</param>
        public static void DrawIndentedListItemBackground(DrawItemEventArgs args, int indentWidth, int level, Brush[] normalBrushes, Image selectedFillImage)
        {
            // Every level gets the same selected image and Gainsboro disabled brush, so each level
            // index has a fill.
            object[] selectedFills = new object[normalBrushes.Length]; // use selected fills all the way down
            object[] disabledFills = new object[normalBrushes.Length]; // use Gainsboro fills all the way down
            for (int i = 0; i < selectedFills.Length; i++)
            {
                selectedFills[i] = selectedFillImage;
                disabledFills[i] = Brushes.Gainsboro;
            }
            drawIndentedListItemBackground(args, indentWidth, level, normalBrushes, selectedFills, disabledFills);
        }

        private static void drawIndentedListItemBackground(DrawItemEventArgs args, int indentWidth, int level, object[] normalFills, object[] selectedFills, object[] disabledFills)
        {
            // Work on a copy so that replacing one level's fill for selection does not change the
            // caller's normal fills array.
            object[] fills = new object[normalFills.Length];
            normalFills.CopyTo(fills, 0);
			if ((args.State & DrawItemState.Disabled) != 0)
			{
				fills = disabledFills;
			} 
			if ((args.State & DrawItemState.Selected) != 0)
			{
				// Only the item's own level switches to the selected fill, and shallower levels
				// keep their strips. This check runs after the disabled one, so a selected
				// disabled item still shows the selected fill at its level.
				fills[level] = selectedFills[level];
			}
			Rectangle b = args.Bounds;
			drawIndentedListItemBackground(args.Graphics, b, indentWidth, level, fills);
        }

        private static void drawIndentedListItemBackground(Graphics g, Rectangle bounds, int indentWidth, int level, object[] levelFills)
        {
			// level must be below the number of fills, or indexing levelFills fails.
			Devel.Assert(level < levelFills.Length, "There is no fill provided for level " + level + " items");

            for (int i = 0; i <= level; i++)
            {
                // Each deeper level starts indentWidth further right and is narrower by the same
                // amount, so all right edges line up. Later levels paint over earlier ones,
                // leaving a strip of each shallower fill at the left. For example, with
                // indentWidth 16, level 2 and bounds x=0, width 200, the fills are drawn at 0/200,
                // 16/184 and 32/168.
                Rectangle levelFillBounds = new Rectangle(bounds.Left + indentWidth * i, bounds.Top, bounds.Width - (indentWidth * i), bounds.Height);
                drawListItemBackground(levelFills[i], g, levelFillBounds);
			}
        }

        /// <summary>
        /// Can be called from a ListView.DrawItem event handler to easily create an item background.
        /// </summary>
        /// <remarks>level 0 gets the darker fill and level 1 gets the lighter fill.</remarks>
        /// <param name="itemEventArgs">The DrawItem event argument as passed to the subscriber.</param>
        /// <param name="darkBrush">The brush to use for the darker fill of the first level.</param>
        public static void DrawHierarchyListItemBackground(DrawItemEventArgs itemEventArgs, int indentWidth, int level, Brush darkBrush)
		{
			Brush fillBrush1 = Brushes.Red;
			Brush fillBrush2 = Brushes.Red;
			int secondRectWidth;

			// Level 0 fills the whole row with darkBrush. Level 1 fills it white with a darkBrush
			// strip indentWidth wide at the left. Other levels get a zero-width strip.
			switch (level)
			{
				case 0:
					fillBrush1 = darkBrush;
					secondRectWidth = 0;
					break;
				case 1:
					fillBrush1 = Brushes.White;
					fillBrush2 = darkBrush;
					secondRectWidth = indentWidth;
					break;
				default:
					secondRectWidth = 0;
					break;
			}
            if ((itemEventArgs.State & DrawItemState.Disabled) != 0)
            {
                fillBrush1 = Brushes.Gainsboro;
                fillBrush2 = Brushes.Gainsboro;
            }
            if ((itemEventArgs.State & DrawItemState.Selected) != 0)
            {
                // Selection replaces only the main fill, so the level-1 strip keeps its dark or
                // Gainsboro brush.
                fillBrush1 = Brushes.CornflowerBlue;
            }
            Rectangle b = itemEventArgs.Bounds;
            itemEventArgs.Graphics.FillRectangle(fillBrush1, b);
            Rectangle r2 = new Rectangle(b.Left, b.Top, secondRectWidth, b.Height);
            itemEventArgs.Graphics.FillRectangle(fillBrush2, r2);
        }

        public static Rectangle PaintReportElementBackground(Graphics g, Rectangle b, Color bgColor, bool selected)
        {
            if (selected)
            {
                DrawSelectedBackgroundRectangle(g, b);
            }
            else
            {
                g.FillRectangle(BrushCache.GetBrushForColor(bgColor), b);
            }
            return b;
        }

        public static Rectangle PaintListItemBackground(Graphics g, Rectangle b, bool selected, bool enabled, Color enabledColor, Color disabledColor)
        {
            if (selected)
            {
                DrawSelectedBackgroundRectangle(g, b);
            }
            else
            {
                Color fade = enabled ? enabledColor : disabledColor;
                g.FillRectangle(BrushCache.GetBrushForColor(fade), b);
            }
            return b;
        }

        public static void PaintListItemBackground3D(DrawItemEventArgs e, bool category_inset)
        {
            bool enabled = (e.State & DrawItemState.Disabled) == 0;
            bool selected = (e.State & DrawItemState.Selected) != 0;
            PaintListItemBackground3D(e.Graphics, e.Bounds, selected, enabled, category_inset);
        }

        public static void PaintListItemBackground3D(Graphics g, Rectangle b, bool selected, bool enabled, bool category_inset)
        {
            if (selected)
            {
                DrawSelectedBackgroundRectangle(g, b);
            }
            else
            {
                Color topColor = enabled ? Color.White : LIST_BACKING_GRADIENT_SHADOW;
                Color bottomColor = enabled ? LIST_BACKING_GRADIENT_SHADOW : LIST_BACKING_GRADIENT_SHADOW_DARKER;
                g.FillRectangle(BrushCache.GetBrushForColor(topColor), b);
                // The upper half is solid topColor, and the lower half blends to bottomColor. The
                // halving rounds down for odd heights.
                int rectBound = b.Top + b.Height / 2;
                Rectangle bottomGradientRect = new Rectangle(b.Left, rectBound, b.Width, b.Height / 2);
                Rectangle insetBrushRect = bottomGradientRect;
                // The brush rectangle is inflated by one, so the end colour reaches the last row
                // of the fill.
                insetBrushRect.Inflate(1, 1);
                LinearGradientBrush backing = new LinearGradientBrush(insetBrushRect, topColor, bottomColor, 90);
                g.FillRectangle(backing, bottomGradientRect);
            }
            if (category_inset)
            {
                // The 9-pixel category strip is painted last, so it also covers a selected
                // background.
                Rectangle catInsetBounds = new Rectangle(b.Left, b.Top, 9, b.Height);
                g.FillRectangle(BrushCache.GetBrushForColor(LIST_HEADING_BACKING), catInsetBounds);
            }
        }

        public static void PaintListHeaderItemBackground3D(DrawItemEventArgs e, bool show_selection)
        {
            bool enabled = (e.State & DrawItemState.Disabled) == 0;
            bool selected = (e.State & DrawItemState.Selected) != 0 && show_selection;
            PaintListHeaderItemBackground3D(e.Graphics, e.Bounds, selected, enabled);
        }

        public static void PaintListHeaderItemBackground3D(Graphics g, Rectangle b, bool selected, bool enabled)
        {
            if (selected)
            {
                DrawSelectedBackgroundRectangle(g, b);
			}
			else
			{
				g.FillRectangle(BrushCache.GetBrushForColor(LIST_HEADING_BACKING), b);
			}
        }

        /// <summary>
        /// Generic method to convert incoming image data into proper System.Drawing.Image.
        /// </summary>
        /// <param name="imageData">The raw bytes of the image.  This could include bitmaps, png, gif, or jpeg format.</param>
        /// <returns>Returns a Bitmap if loading succeeded, otherwise a generic null image is returned.</returns>
        public static Image CreateImageFromData(byte[] imageData)
        {
            if (imageData != null)
            {
                try
                {
                    // The MemoryStream is deliberately not disposed here, because GDI+ may read
                    // from the stream for as long as the Bitmap is alive.
                    return new System.Drawing.Bitmap(new MemoryStream(imageData));
                }
                catch (Exception e)
                {
                    Devel.DebugWriteLine("Problem image loading: " +  e.Message);
                }
            }
            // Null or unreadable data falls back to the embedded placeholder image.
            return GetEmbeddedImage("NullImage.jpg");
        }

        /// <summary>
        /// Generic method to convert from a stream to proper System.Drawing.Image.
        /// </summary>
        /// <param name="imageData">The raw stream of the image. </param>
        /// <returns>Returns a Bitmap if loading succeeded, otherwise a generic null image is returned.</returns>
        public static Image CreateImageFromStream(Stream imageStream)
        {
            if (imageStream != null)
            {
                try
                {
                    return new System.Drawing.Bitmap(imageStream);
                }
                catch (Exception e)
                {
                    Devel.DebugWriteLine("Problem image loading: " +  e.Message);
                }
            }
            return GetEmbeddedImage("NullImage.jpg");
        }
        

        /// <summary>
        /// Returns a new Image instance of the embedded resource 'imageName'.
        /// </summary>
        /// <param name="imageName">The name of the image embedded as a manifest resource that is held in this project.</param>
        /// <returns>The image loaded from the resource.</returns>
        public static Image GetEmbeddedImage(string imageName)
        {
            // The manifest name is the root namespace plus the file name, for example
            // R3.Avalanche.Utils.NullImage.jpg.
            string imageResourceName = string.Format("R3.Avalanche.Utils.{0}", imageName);
            Image img;
            try
            {
                Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(imageResourceName);
                img = CreateImageFromStream(s);
            }
            catch (Exception e)
            {
                // The resource name is added to the message, and the original exception is kept as
                // the inner one.
                throw new Exception("Utils.GetEmbeddedImage - cannot find embedded resource: " + imageResourceName, e);
            }
            return img;
        }

        /// <summary>
        /// Cycles thru various names to get a name to display in the most amount of room.
        /// </summary>
		public static string GetNameToFitWidth(string firstName, string lastName, System.Drawing.Graphics g, Font font, int maxWidth)
        {
            ArrayList availableString = new ArrayList();
            // Candidates run from longest to shortest, for example "Ann Lee", "Ann L", "Ann",
            // "AL". The first one measuring strictly narrower than maxWidth wins. If none fits,
            // the shortest is returned anyway, and with both names empty the result is "".
            if (!String.IsNullOrEmpty(firstName) && !String.IsNullOrEmpty(lastName))
            {
                availableString.Add(firstName + " " + lastName);
                availableString.Add(firstName + " " + lastName.Substring(0, 1));
                availableString.Add(firstName);
                availableString.Add(firstName.Substring(0, 1) + lastName.Substring(0, 1));
            }
            else if (!String.IsNullOrEmpty(firstName))
            {
                availableString.Add(firstName);
                availableString.Add(firstName.Substring(0, 1));
            }
            else if (!String.IsNullOrEmpty(lastName))
            {
                availableString.Add(lastName);
                availableString.Add(lastName.Substring(0, 1));
            }

            string returnString = "";
            for (int i = 0; i < availableString.Count; i++)
            {
                returnString = availableString[i].ToString();
                if (g.MeasureString(returnString, font).Width < maxWidth)
                    break;
            }
            return returnString;
        }

        /// <summary>
        /// Get a string who's width fits within the specified dimensions.  Supplies '...' as indicator that the string has
        /// been shortened.
        /// </summary>
        /// <param name="text">The text the be rendered.</param>
        /// <param name="g">The graphics instance to use for measurements.</param>
        /// <param name="font">The font used for measuring the text.</param>
        /// <param name="maxWidth">The maximum available width in pixels.</param>
        /// <returns>The character-capped text string with a '...' at the end to indicate capping.</returns>
        public static string GetCappedStringToFitWidth(string text, System.Drawing.Graphics g, Font font, int maxWidth)
        {
            if (g.MeasureString(text, font).Width < maxWidth)
                return text;

            string capped = text;

            // The loop stops at one character, so the result is at least that character plus "..."
            // even when that does not fit.
            while (capped.Length > 1)
            {
                capped = capped.Substring(0, capped.Length - 1);
                if (g.MeasureString(capped + "...", font).Width < maxWidth)
                    break;
            }

            return capped + "...";
        }
    
        public static int CalculateHeightForSingleTextLine(System.Drawing.Graphics g, Font font, int width)
        {
            // Measuring "|" within the given width gives the height of one line, padding included.
            // Rounding up avoids clipping a partial pixel.
            SizeF f = g.MeasureString("|", font, width);
            return (int)Math.Ceiling(f.Height);
        }

        public static float CalculateWidthForText(System.Drawing.Graphics g, Font font, String text)
        {
            SizeF f = g.MeasureString(text, font);
            return f.Width;
        }

        public static int SumHeights(ArrayList heights)
        {
            int sumTotal = 0;
            // Each element is unboxed to int, so an element that is not an int throws
            // InvalidCastException.
            foreach (int height in heights)
            {
                sumTotal += height;
            }

            return sumTotal;
        }
          
        /// <summary>
        /// Returns a standard gradient brush that accounts for the fact that GDI+ does not draw the last line on the 
        /// left and bottom lines of a fill-rectangle, so we have to inflate it to get the 'true' end color on the
        /// lower right corner.
        /// </summary>
        /// <param name="bounds">The bounding area for the gradient.</param>
        /// <param name="topColor">The top-most color of the gradient.</param>
        /// <param name="bottomColor">The bottom-most color of the gradient.</param>
        /// <returns>Returns the gradient.</returns>
        public static Brush GetGradientBrushAlongY(System.Drawing.RectangleF bounds, Color topColor, Color bottomColor)
        {
            // LinearGradientBrush rejects a rectangle with zero width or height, so a solid top
            // colour is returned instead.
            if (bounds.Height == 0 || bounds.Width == 0)
                return new System.Drawing.SolidBrush(topColor);

            // The gradient is inflated by one pixel on each side, so the end colour lands on the
            // last drawn row. Bounds (10, 10, 100, 20) give a gradient over (9, 9, 102, 22).
            RectangleF grad = new RectangleF(bounds.Left - 1, bounds.Top -1, bounds.Width + 2, bounds.Height + 2);
            LinearGradientBrush backing = new LinearGradientBrush(grad, topColor, bottomColor, 90);

            return backing;
        }

        public static void FillGradientRectangleAlongY(Graphics g, RectangleF bounds, Color topColor, Color bottomColor)
        {
            if (bounds.Height == 0 || bounds.Width == 0)
                return;

            RectangleF grad = new RectangleF(bounds.Left - 1, bounds.Top -1, bounds.Width + 2, bounds.Height + 2);
            // This leaves the caller's Graphics with PixelOffsetMode.None. An angle of 90 runs top
            // to bottom, and 0 runs left to right.
            g.PixelOffsetMode = PixelOffsetMode.None;
            LinearGradientBrush backing = new LinearGradientBrush(grad, topColor, bottomColor, 90);
            g.FillRectangle(backing, bounds);
        }

        public static void FillGradientRectangleAlongX(Graphics g, RectangleF bounds, Color leftColor, Color rightColor)
        {
            if (bounds.Height == 0 || bounds.Width == 0)
                return;

            RectangleF grad = new RectangleF(bounds.Left - 1, bounds.Top - 1, bounds.Width + 2, bounds.Height + 2);
            g.PixelOffsetMode = PixelOffsetMode.None;
            LinearGradientBrush backing = new LinearGradientBrush(grad, leftColor, rightColor, 0f);
            g.FillRectangle(backing, bounds);
        }

		public static void DrawSelectedBackgroundRectangle(Graphics g, RectangleF bounds)
        {
            g.FillRectangle(GetSelectedBackgroundBrush(bounds), bounds);
        }

        public static void FillSoftHeaderRectangle(Graphics g, RectangleF bounds)
        {
            g.FillRectangle(BrushCache.GetBrushForColor(SOFTHEADER_BOTTOM_COLOR), bounds);
            // The gradient band is always 20 units high, whatever the height of bounds. The rest
            // of bounds keeps the solid bottom colour.
            RectangleF upper = new RectangleF(bounds.Left, bounds.Top, bounds.Width, 20);
            GraphicsUtils.FillGradientRectangleAlongY(g, upper, SOFTHEADER_TOP_COLOR, SOFTHEADER_BOTTOM_COLOR);
        }

        public static LinearGradientBrush GetSelectedBackgroundBrush(RectangleF bounds)
        {
            RectangleF insetBrushRect = bounds;
            // The brush rectangle is inflated by one, so HILITE_BOTTOM_COLOR reaches the last row.
            insetBrushRect.Inflate(1, 1);
            return new LinearGradientBrush(insetBrushRect, HILITE_TOP_COLOR, HILITE_BOTTOM_COLOR, 90);
        }

        public static string CalculateAbbreviatedTextToFitRegion(System.Drawing.Graphics g, System.Drawing.Font font, String text, int available_space_in_pixels)
        {
            string width_text = text;
            bool is_text_within_pixel_bounds = (g.MeasureString(width_text, font).Width <= available_space_in_pixels);

            // Each pass drops four characters and appends "...", so after the first pass it
            // removes one real character per pass. "Benjamin" becomes "Benj...", then "Ben...",
            // then "Be...". Text shorter than 6 characters is never shortened. If it still does
            // not fit, an empty string is returned. Note that fitting here means "<=", while the
            // other fit helpers use "<".
            while (width_text.Length >= 6 && !is_text_within_pixel_bounds)
            {
                width_text = width_text.Substring(0, width_text.Length - 4) + "...";
                is_text_within_pixel_bounds = (g.MeasureString(width_text, font).Width <= available_space_in_pixels);
            }

            if (!is_text_within_pixel_bounds)
                return "";
            else
                return width_text;
        }

        public static void FillRoundedRect(Graphics g, RectangleF r, Brush brush, int radius)
        {
            PointF[] rr = getRoundedRectanglePolygon(r, radius);
            g.FillPolygon(brush, rr);
        }

        public static void FillRoundedRect(Graphics g, RectangleF r, Brush brush, Pen drawPen, int radius)
        {
            // The rectangle is shrunk by the pen width rounded up on every side, so the stroke
            // stays inside r. A 1.5 pen shrinks it by 2 on each side. Setting round caps changes
            // the caller's pen.
            int borderWidth = Convert.ToInt32(Math.Ceiling(drawPen.Width));
            r = RectangleF.Inflate(r, -borderWidth, -borderWidth);

            drawPen.StartCap = drawPen.EndCap = LineCap.Round;
            GraphicsPath graphicsPath = new GraphicsPath();
            // AddArc's width and height are the ellipse's bounding size, so radius acts as the
            // corner diameter here. A radius of 10 gives corners curved over 5 pixels.
            graphicsPath.AddArc(r.X, r.Y, radius, radius, 180, 90);
            graphicsPath.AddArc(r.X + r.Width - radius, r.Y, radius, radius, 270, 90);
            graphicsPath.AddArc(r.X + r.Width - radius, r.Y + r.Height - radius, radius, radius, 0, 90);
            graphicsPath.AddArc(r.X, r.Y + r.Height - radius, radius, radius, 90, 90);
            graphicsPath.CloseAllFigures();
            // Fill before stroke, so the outline sits on top of the fill.
            g.FillPath(brush, graphicsPath);
            g.DrawPath(drawPen, graphicsPath);
        }

        public static void DrawRoundedRect(Graphics g, RectangleF r, Pen pen, int radius)
        {
            PointF[] rr = getRoundedRectanglePolygon(r, radius);
            g.DrawPolygon(pen, rr);
        }

        private static PointF[] getRoundedRectanglePolygon(RectangleF r, int radius)
        {
            // The corners are cut by straight diagonals, not arcs. A radius larger than half a
            // side makes the edges cross.
            PointF[] rr = new PointF[8] 
            { 
                new PointF(r.Left, r.Top + radius), 
                new PointF(r.Left, r.Bottom - radius), 
                new PointF(r.Left + radius, r.Bottom), 
                new PointF(r.Right - radius, r.Bottom), 
                new PointF(r.Right, r.Bottom - radius), 
                new PointF(r.Right, r.Top + radius), 
                new PointF(r.Right - radius, r.Top), 
                new PointF(r.Left + radius, r.Top)
            };
            return rr;
        }


        /// <summary>
        /// Transforms color 'original' to add the brightness of 'tintColor' with 'alpha'. Original is unaffected, only amplitude
        /// of the 'tintColor' can contribute to the resulting shade.
        /// </summary>
        /// <param name="original">The base color from which to start the tint.</param>
        /// <param name="tintColor">The tint color whose brightness will be added to 'original'.</param>
        /// <param name="alpha">The brightness amount (0-255) of 'tintColor' to be used in the tint.</param>
        /// <returns>Transformed version of the 'original' color.</returns>
        public static Color TintBrightColor(Color original, Color tintColor, int alpha)
        {
            // Each channel becomes the original minus how far the tint's channel sits below the
            // tint's brightest channel. Original (200, 200, 200) with tint (100, 80, 60) gives
            // (200, 180, 160). Only the upper end is clamped, so every channel must stay at or
            // above 0, because Color.FromArgb throws for negatives. alpha must be 0..255.
            int tc = Math.Max(Math.Max(tintColor.R, tintColor.G), tintColor.B);
            int r = Math.Min(original.R - tc + tintColor.R, 255);
            int g = Math.Min(original.G - tc + tintColor.G, 255);
            int b = Math.Min(original.B - tc + tintColor.B, 255);
            return Color.FromArgb(alpha, r, g, b);
        }

        public static void FillGlassRectangle(Graphics g, RectangleF b, Color color)
        {
            FillGlassRectangle(g, b, color, .33f);
        }

        public static void FillGlassRectangle(Graphics g, RectangleF b, Color color, float hilitePercentFromTop)
        {
			// The top band is hilitePercentFromTop of the height. The bottom band starts one unit
			// higher, so the two overlap. With height 30 and 0.33, the top band is 9.9 tall and
			// the bottom one starts at 8.9.
			RectangleF topRect = new RectangleF(b.X, b.Y, b.Width, b.Height * hilitePercentFromTop);
			RectangleF botRect = new RectangleF(b.X, b.Y + b.Height * hilitePercentFromTop - 1, b.Width, b.Height * (1 - hilitePercentFromTop));
            GraphicsUtils.LighterBy(color, .3f);
			GraphicsUtils.FillGradientRectangleAlongY(g, topRect, GraphicsUtils.LighterBy(color, .25f), color);
            GraphicsUtils.FillGradientRectangleAlongY(g, botRect, GraphicsUtils.DarkerBy(color, .3f), GraphicsUtils.DarkerBy(color, 0));
        }

        public static Rectangle MoveTowardsDesired(Rectangle current, Rectangle desired, Size maxIncrements, out bool arrived)
        {
            // The width increment limits both x and width, and the height increment limits both y
            // and height. For example, x moving from 0 towards 25 by 10 goes 10, 20, 25. arrived
            // is true only when all four values match.
            int x = MoveTowards(current.Left, desired.Left, maxIncrements.Width);
            int y = MoveTowards(current.Top, desired.Top, maxIncrements.Height);
            int w = MoveTowards(current.Width, desired.Width, maxIncrements.Width);
            int h = MoveTowards(current.Height, desired.Height, maxIncrements.Height);

            arrived = x == desired.X && y == desired.Y && w == desired.Width && h == desired.Height;

            return new Rectangle(x, y, w, h);
        }

        public static int MoveTowards(int from, int to, int max_increment)
        {
            return (int)MoveTowards((float)from, (float)to, (float)max_increment);
        }

        public static float MoveTowards(float from, float to, float max_increment)
        {
            // A step that would pass the target returns the target itself, so repeated calls
            // settle exactly on it.
            if (from > to)
            {
                if (from - to <= max_increment)
                    return to;
                return from - max_increment;
            }

            if (to > from)
            {
                if (to - from <= max_increment)
                    return to;
                return from + max_increment;
            }

            return to;
        }

        public static Rectangle ApplyPadding(Rectangle r, Padding p)
        {
            int left = r.Left + p.Left;
            int top = r.Top + p.Top;
            int right = r.Right - p.Right;
            int bottom = r.Bottom - p.Bottom;

            return new Rectangle(left, top, right - left, bottom - top);
        }
    
        public static void DrawAmplitudeList(Graphics g, Rectangle bounds, double loadingProgress, double mediaDurationInSeconds, Func<TimeSpan, int?> amplitudeSource, Color waveColor, Color backColorTop, Color backColorBottom, Color blockColorTop, Color blockColorBottom, Color blockColorSurround, bool showLoadingProgressAnimation, string loadingText)
        {
            if (waveColor.IsEmpty)
                waveColor = Color.Yellow;

            // Only the size of bounds is used. Everything is drawn from (0, 0), so it lands on
            // bounds only if the Graphics origin is already there.
            RectangleF outerRect = (RectangleF)bounds;
            int width = (int)outerRect.Width;
            int height = (int)outerRect.Height;
            int halfHeight = height / 2;

            Pen blackPen = new Pen(Color.CornflowerBlue);
            Point leftOuter = new Point(0, halfHeight);
            Point rightOuter = new Point(width, halfHeight);
            g.DrawLine(blackPen, leftOuter, rightOuter);
            g.PixelOffsetMode = PixelOffsetMode.HighQuality; // caps off any cool problems with offsets rendering
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Pen wavePen = new Pen(waveColor);

            int firstContentIndex = -1;
            int lastContentIndex = -1;
            // width + 1 entries, so both the first and the last moment of the media are sampled,
            // one per pixel column. With width 200 and 60 seconds, column 100 asks for 30 seconds.
            // The width must be above zero, since 0 / 0 is NaN and TimeSpan.FromSeconds rejects
            // NaN.
            double?[] sampleSizes = new double?[width + 1];
            for (int i = 0; i <= width; i++)
            {
                double progress = (double)i / width;
                double miliseconds = mediaDurationInSeconds * progress;
                int? amplitude = amplitudeSource(TimeSpan.FromSeconds(miliseconds));


                // The first and last columns that have data bound the background block. Null
                // columns between them stay as gaps in the wave.
                if (firstContentIndex == -1 && amplitude != null)
                    firstContentIndex = i;
                if (amplitude.HasValue)
                {
                    const int bitsPerSample = Int16.MaxValue;
                    int correctedAmp = amplitude.Value;
                    // The amplitude is scaled by 32767 and then limited to 0..1. For example,
                    // 16384 gives about 0.5.
                    double bufferSize = MathUtils.ClipToRange(correctedAmp / (float)bitsPerSample, 0, 1);
                    sampleSizes[i] = bufferSize;
                    lastContentIndex = i;
                }
                else
                {
                    sampleSizes[i] = null;
                }
            }

            // progressX is the column that loading has reached, placed between the first and last
            // content columns by loadingProgress.
            float progressX = MathUtils.Interpolate(firstContentIndex, lastContentIndex, (float)loadingProgress);
            if (loadingProgress < 1 && showLoadingProgressAnimation)
            {
                // While loading is animated, the block ends just before progressX, where the dark
                // overlay begins.
                lastContentIndex = (int)Math.Min(lastContentIndex, progressX - 1);
            }

            FillGradientRectangleAlongY(g, new RectangleF(0, 0, width, height), backColorTop, backColorBottom);

            g.PixelOffsetMode = PixelOffsetMode.HighQuality; // caps off any cool problems with offsets rendering
            if (firstContentIndex != -1 && lastContentIndex != -1)
            {
                // The block is widened by one column on each side, and X moves one more to the
                // left. First 10 and last 50 give x 8 and width 43.
                firstContentIndex--;
                lastContentIndex++;
                if (lastContentIndex >= width)
                {
                    // about to hit a dumb border/render bug on .net here, know that rects
                    // get inappropriately rendered when their bounds's right equals the control width
                    // so, we need to move out of bounds until it's fine again
                    lastContentIndex += 2;
                }
                // The top at 1 and the height of height - 3 keep the outline inside. DrawRectangle
                // covers rows 1 to height - 2, because it draws one pixel past the height.
                Rectangle blockBounds = new Rectangle(firstContentIndex - 1, 1, (lastContentIndex - firstContentIndex) + 1, (height - 3));
                FillGradientRectangleAlongY(g, blockBounds, blockColorTop, blockColorBottom);
                g.DrawRectangle(new Pen(blockColorSurround), blockBounds);
            }
            g.PixelOffsetMode = PixelOffsetMode.Default;
            // draw the samples
            for (int i = 0; i <= width; i++)
            {
                double? sampleHeight = sampleSizes[i];
                if (sampleHeight != null)
                {
                    double bufferSizeFactor = sampleHeight.Value;
                    double singleSide = halfHeight * (bufferSizeFactor);
                    // Each sample is a vertical line centred on the middle row, with its
                    // half-length scaled by the sample. With height 40 and a sample of 0.5, it
                    // runs from y 10 to y 30.
                    PointF topPoint = new PointF(i, (float)(halfHeight + singleSide));
                    PointF botPoint = new PointF(i, (float)(halfHeight - singleSide));
                    g.DrawLine(wavePen, topPoint, botPoint);
                }
            }

            if (loadingProgress < 1)
            {
                Rectangle loadBox = new Rectangle((int)progressX, 0, width - (int)progressX, height);
                Rectangle boxInset = loadBox;
                boxInset.Inflate(-2, -2);
                if (showLoadingProgressAnimation)
                {
                    g.FillRectangle(new SolidBrush(Color.FromArgb(100, 0, 0, 0)), loadBox);
                    // render load animation crawl
                    float topOffset = (float)((DateTime.UtcNow.TimeOfDay.TotalSeconds * 10) % 100);
                    Pen topCrawlPen = new Pen(Color.FromArgb(120, 120, 30), 2);
                    topCrawlPen.DashStyle = DashStyle.Dash;
                    topCrawlPen.DashOffset = -topOffset * 0.2f;
                    // Two dashed lines are drawn 10 pixels above and 9 pixels below the centre,
                    // from the right edge back to progressX.
                    g.DrawLine(topCrawlPen, width, (height / 2) - 10, progressX, (height / 2) - 10);
                    g.DrawLine(topCrawlPen, width, (height / 2) + 9, progressX, (height / 2) + 9);
                }

                if (!String.IsNullOrEmpty(loadingText))
                {
                    StringFormat fmt = new StringFormat(StringFormat.GenericDefault);
                    fmt.FormatFlags = StringFormatFlags.NoWrap;
                    fmt.Trimming = StringTrimming.None;
                    fmt.LineAlignment = StringAlignment.Center;
                    fmt.Alignment = StringAlignment.Center;
                    // The text stays opaque up to 90 % progress, then fades linearly to
                    // transparent at 100 %. For example, 0.95 gives alpha 128.
                    double progToEnd = loadingProgress <= .9 ? 0 : (loadingProgress - .9) / .1;
                    Brush textBrush = new SolidBrush(Color.FromArgb(255 - (int)(progToEnd * 255), Color.Gold));
                    RectangleF loadBoxPaint = loadBox;
                    // Two extra pixels of height move the vertically centred text down by one
                    // pixel.
                    loadBoxPaint.Height += 2;
                    g.DrawString(loadingText, new Font("Segoe UI", 8), textBrush, loadBoxPaint, fmt);
                }
            }
        }

        public static Rectangle CenterWithin(Size size, Rectangle bounds)
        {
            // Integer division rounds the offset down. A size larger than bounds gets a negative
            // offset and overhangs on both sides. Bounds (0, 0, 100, 50) with size 30 x 20 give
            // (35, 15).
            return new Rectangle(bounds.Left + (bounds.Width - size.Width) / 2, bounds.Top + (bounds.Height - size.Height) / 2, size.Width, size.Height);
        }

        public static float DotsPerCmFromDpi(float dpi)
        {
            // 2.54 cm per inch, so 96 dpi is about 37.8 dots per cm.
            return (float)dpi / 2.54f;
        }

        public static SizeF ApplyScaleToSizeF(SizeF originalSize, float dotsPerCm, float imageSizeFactor)
        {
            // Pixels are converted to centimetres and then scaled. 378 pixels at 37.8 dots per cm
            // and a factor of 1 give 10.
            SizeF scaledSize = new SizeF(   originalSize.Width / dotsPerCm * imageSizeFactor,
                                            originalSize.Height / dotsPerCm * imageSizeFactor);

            return scaledSize;
        }
    }
}
