using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// Label that paints its own text. Large fonts with a border are drawn as a stroked and filled
	/// outline path, everything else through DrawString. It can shrink the font to fit the bounds
	/// and can grow its height to fit wrapped text.
	/// </summary>
	[DesignerCategory("Code")]
	public class SmartLabel : Label
	{
		#region Fields

		private float borderSize = 0;
		private Color borderColor = Color.White;
		private bool fitTextToExtents;
		private float minimumFontSize = 1;
		private bool wordWrap;
		private bool hideBelowMinimumFontSize;
		private bool autoSizeHeight = false;
		private StringTrimming trimmingMode = StringTrimming.None;
		private bool forceScreenFontsOnly = false;
		private string customFont = null;
		
		private Pen borderPen;
		private SizeF drawingSize;
		private GraphicsPath drawingPath;
		private SolidBrush drawingForeColorBrush;

		#endregion
		
		#region Constructors
		
		public SmartLabel()
			: base()
		{
			// Makes the base label use GDI+ text rendering, the same engine OnPaint draws with.
			this.UseCompatibleTextRendering = true;
			
			drawingPath = new GraphicsPath();
			this.updateDrawingStuff();
		}
		
		#endregion
		
		#region Overrides
		
		protected override void OnForeColorChanged(System.EventArgs e)
		{
			base.OnForeColorChanged(e);
			this.updateDrawingStuff();
		}
		
		#region Properties
		
		/// <summary>
		/// The thickness of the border around the text
		/// </summary>
		[Browsable(true)]
		[Category("Appearance"), Description("The border's thickness"), DefaultValue(0.0f)]
		public float BorderSize
		{
			get { return this.borderSize; }
			set
			{
				this.borderSize = value;
				this.updateDrawingStuff();
				this.Invalidate();
			}
		}
		
		/// <summary>
		/// The color of the outer border around the text
		/// </summary>
		[Browsable(true)]
		[Description("The border color of this component")]
		[DefaultValue(typeof(Color), "White")]
		[Category("Appearance")]
		public Color BorderColor
		{
			get { return this.borderColor; }
			set
			{
				this.borderColor = value;
				// borderPen is null while BorderSize is 0. With a zero border the colour is only
				// stored, and it is used when a pen is next built.
				if (this.BorderSize != 0)
				{
					borderPen.Color = value;
				}
				this.Invalidate();
			}
		}

		/// <summary>
		/// The name of a font in our app's font hub, that's loaded from local resources, and optionally can be 
		/// rendered in its anti-aliasing version
		/// </summary>
		[Category("Appearance")]
		[DefaultValue(typeof(string), "")]
		[Description("The name of a custom font to use. Can set this value to a number index, which will autoreplace the number with a font key from the FontHub")]
		public string CustomFont
		{
			get { return this.customFont; }
			set
			{
				if (value != customFont)
				{
					string val;
					int ordinal;
					// Numeric text is treated as an index into FontHub and replaced by the key at
					// that index. Names FontHub doesn't know are not stored as given.
					if (int.TryParse(value, out ordinal))
					{
						val = FontHub.MainInstance.GetFontKeyAt(ordinal);
					}
					else if (FontHub.MainInstance.IsFontKnown(value))
					{
						val = value;
					}
					else
					{
						val = "";
					}
					this.customFont = val;
					this.Invalidate();
				}
			}
		}
		
		[Category("Appearance")]
		[DefaultValue(false)]
		[Description("Prevents the smart label from using shape-based anti-aliased rendering for larger font sizes")]
		public bool ForceScreenFontsOnly
		{
			get { return this.forceScreenFontsOnly; }
			set
			{
				this.forceScreenFontsOnly = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Setting this value to true will instruct the label to reduce the font size so that the text fits visually
		/// inside the label.
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[DefaultValue(typeof(bool), "false")]
		[Description(
			"When set to True, reduces the font size if the item's text doesn't fit inside the bounding box. This is useful for localized text. Note: AutoSize must be set to False for this property to work.")
		]
		public bool FitTextToExtents
		{
			get { return this.fitTextToExtents; }
			set
			{
				// Ignored while AutoSize is true, so AutoSize has to be turned off before this is
				// set.
				if (this.AutoSize)
					return;
				this.fitTextToExtents = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Sets whether text within this component will wrap or not
		/// </summary>
		[Browsable(true)]
		[Category("Appearance"), Description("Wrap text within the designer width"), DefaultValue(typeof(bool), "false")]
		public bool WordWrap
		{
			get { return this.wordWrap; }
			set
			{
				this.wordWrap = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// When FitTextToExtents = true, sets the minimum size that the text can be reduced to
		/// </summary>
		[Browsable(true)]
		[Category("Appearance"), Description("Specifies the font size that won't be dropped below when trying to fit text to extents"), DefaultValue(1.0f)]
		public float MinimumFontSize
		{
			get { return this.minimumFontSize; }
			set
			{
				// Clamped to the range 1..20; for example, 0.5 becomes 1 and 36 becomes 20.
				this.minimumFontSize = System.Math.Min(System.Math.Max(1, value), 20);
				this.Invalidate();
			}
		}

		/// <summary>
		/// The component will only draw itself if the text can be reduced to fit its extents without going below this particular
		/// font size
		/// </summary>
		[Browsable(true)]
		[Category("Appearance"), Description(
			"Prevents label from drawing itself if in order to fit to its extents it has to drop below its MinimumFontSize"),
		DefaultValue(typeof(bool), "false")]
		public bool HideBelowMinimumFontSize
		{
			get { return this.hideBelowMinimumFontSize; }
			set
			{
				this.hideBelowMinimumFontSize = value;
				this.Invalidate();
			}
		}
		
		/// <summary>
		/// Get or sets a value that determines if this control should AutoSize itself to fit its
		/// wrapped text by changing its height
		/// </summary>
		[Browsable(true)]
		[Category("Appearance"), Description("This changes the behaviour of AutoSize so that the label maintains a fixed width, wraps text, and automatically resizes its height to fit the wrapped text"), DefaultValue(typeof(bool), "false")]
		public bool AutoSizeHeight
		{
			get { return this.autoSizeHeight; }
			set
			{
				if (autoSizeHeight != value)
				{
					this.autoSizeHeight = value;
					// Height fitting only works with wrapping, so turning it on forces WordWrap
					// on. Turning it off leaves WordWrap as it is.
					if (autoSizeHeight && !wordWrap)
						this.wordWrap = true;
					this.adjustHeightIfRequired();
				}
			}
		}
		
		public override string Text
		{
			get { return base.Text; }
			set
			{
				// Only a real change of text triggers a new height measurement.
				if (base.Text != value)
				{
					base.Text = value;
					this.adjustHeightIfRequired();
				}
			}
		}
		
		public override System.Drawing.Size MaximumSize
		{
			get { return base.MaximumSize; }
			set
			{
				base.MaximumSize = value;
				this.adjustHeightIfRequired();
			}
		}
		
		public override Font Font
		{
			get { return base.Font; }
			set
			{
				base.Font = value;
				this.adjustHeightIfRequired();
			}
		}

		#endregion

		#region Appearance

		/// <summary>
		/// System.Drawing.StringTrimming determines what to do with text if it exceeds its layout rectangle
		/// </summary>
		[Browsable(true)]
		[Category("Appearance"), Description(
			"If the text cannot be fit into the label's bounds by shrinking the font and/or word-wrapping, then this is the trimming method that will be used for truncating the text"),
		DefaultValue(typeof(StringTrimming), "None")]
		public StringTrimming TrimmingMode
		{
			get { return this.trimmingMode; }
			set
			{
				this.trimmingMode = value;
				this.Invalidate();
			}
		}
		
		#endregion

		#region Term Location
		
		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize(e);
			// Setting Size inside adjustHeightIfRequired raises Resize again. The width is
			// unchanged, so the second pass measures the same size and the loop settles.
			this.adjustHeightIfRequired();
		}
		
		#endregion

		public override Size GetPreferredSize(Size proposedSize)
		{
			// Keeps the proposed width and replaces only the height.
			if (this.autoSizeHeight)
			{
				proposedSize.Height = this.getAutoSizeHeightSizing().Height;
				return proposedSize;
			}
			else
				return base.GetPreferredSize(proposedSize);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.drawingForeColorBrush != null)
				{
					drawingForeColorBrush.Dispose();
				}
				if (this.drawingPath != null)
				{
					drawingPath.Dispose();
				}
				if (borderPen != null)
				{
					borderPen.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Returns the largest X and Y over all points, measured from the origin rather than as a
		/// bounding-box size. Negative coordinates never reduce it, and an empty path gives 0 x 0.
		/// </summary>
		private static SizeF MeasurePath(GraphicsPath path)
		{
			SizeF size = new SizeF(0.0F, 0.0F);
			if (path.PointCount > 0)
			{
				foreach (PointF p in path.PathPoints)
				{
					if (p.X > size.Width)
					{
						size.Width = p.X;
					}
					if (p.Y > size.Height)
					{
						size.Height = p.Y;
					}
				}
			}
			return size;
		}

		private void updateDrawingStuff()
		{
			borderPen = (this.borderSize == 0.0) ? null : new Pen(new SolidBrush(borderColor), borderSize);
			this.drawingForeColorBrush = new SolidBrush(this.ForeColor);
		}
		
		#endregion
		
		#region Public

		internal void adjustHeightIfRequired()
		{
			// Acts only when AutoSize is off and both AutoSizeHeight and wordWrap are on.
			if (!this.AutoSize && this.autoSizeHeight && this.wordWrap)
			{
				this.Size = this.getAutoSizeHeightSizing();

				this.Invalidate();
			}
		}

		private Size getAutoSizeHeightSizing()
		{
			Font drawingFont = this.getDesiredFont();
			SizeF size;
			using (StringFormat sf = this.getStringFormat())
			// Reading Handle creates the window handle if it doesn't exist yet.
			using (Graphics g = Graphics.FromHwnd(this.Handle))
			{
				size = g.MeasureString(this.Text, drawingFont, this.Bounds.Width, sf);
			}
			
			// A MaximumSize height of 0 means no cap. A 2 px margin is added. For example, a
			// measured 47.6 gives 47, capped to 40 by a maximum of 40, then 42.
			int desiredHeight = (MaximumSize.Height == 0) ? (int)size.Height : System.Math.Min(MaximumSize.Height, (int)size.Height);
			return new Size(this.Bounds.Width, desiredHeight + 2);
		}
		
		/// <summary>
		/// Version of Control.DrawToBitmap that doesn't doesn't require you to make the entire control visible and resize
		/// it to fit
		/// </summary>
		public void PaintTo(PaintEventArgs e)
		{
			// First ensure that we're visible on-screen
			bool originallyVisible = this.Visible;
			if (!this.Visible)
				this.Visible = true;
			
			// Now we can get OnPaint to trigger and paint the correct preview
			OnPaint(e);
			
			// Restore to original state
			if (!originallyVisible)
				this.Visible = false;
		}

		/// <summary>
		/// Draws on the supplied graphics context anti-aliased outlined text if there is a border, 
		/// else smoothed text.
		/// </summary>
		/// <param name="e">V Window's PaintEventArgs provide the graphics context for painting.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Ignore paints at too small widths/heights to cause DrawString exceptions getting thrown
			if (this.Width == 0 || this.Height == 0)
				return;
			// Ignore paints if there is no text to draw (this could cause a divide-by-zero later on)
			if (this.Text.Length == 0)
				return;

			e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
			e.Graphics.CompositingQuality = CompositingQuality.HighQuality;
			
			// Adjust the font size if necessary
			drawingPath.Reset();
			Font drawingFont = this.getDesiredFont();
			StringFormat sf = this.getStringFormat();
			// Set when shrinking would drop below MinimumFontSize. The font is then left one step
			// below the minimum, e.g. 12 pt with minimum 9 tries 11, 10, 9 and ends at 8.
			bool weAreUnable = false;
			if (this.fitTextToExtents)
			{
				bool keepGoing = true;
				// Reduce the font size until we'll fit within our bounds
				while (keepGoing && !weAreUnable)
				{
					// With wrapping, text is measured against the label width. Without it, text is
					// measured as one unbounded line.
					SizeF size = (this.WordWrap) ? e.Graphics.MeasureString(this.Text, drawingFont, this.Bounds.Width, sf) :
						e.Graphics.MeasureString(this.Text, drawingFont, PointF.Empty, sf);
					if ((size.Width > this.Bounds.Width) || (size.Height > this.Bounds.Height))
					{
						drawingFont = new Font(drawingFont.FontFamily,
						                       drawingFont.SizeInPoints - 1.0f, drawingFont.Style, drawingFont.Unit,
						                       drawingFont.GdiCharSet, drawingFont.GdiVerticalFont);
						
						// Check our threshold
						if (drawingFont.SizeInPoints < minimumFontSize)
							weAreUnable = true;
					}
					else
						keepGoing = false;
				}
			}

			// If we were unable to fit the text to extents, check if we're staying visible or not
			if (hideBelowMinimumFontSize && weAreUnable)
				return;

			bool firstRenderingAttemptSucceeded = false;
			try
			{
				// AddString takes the em size in pixels, so points are converted first: 12 pt at
				// 96 dpi is 16 px.
				float emSize = convertFontPointsToPixels(e.Graphics, drawingFont.SizeInPoints);
				
				// Determine the dimensions of the text to be drawn
				drawingPath.AddString(Text, drawingFont.FontFamily, (int)drawingFont.Style, emSize, new Point(0, 0), sf);
				
				drawingSize = SmartLabel.MeasurePath(drawingPath);
				drawingSize.Height += borderSize + 5.0f;
				drawingSize.Width += borderSize + 5.0f;
				
				// Draw the outline and fill path if there is a border size > 0 and the font size is large enough
				// for it to be visually effective.
				if (borderSize > 0.0f && drawingFont.Size > 10.0f && !forceScreenFontsOnly)
				{
					// Create the path for the outline of the text
					drawingPath.Reset();
					if (borderPen != null)
					{
						// The outline is stroked before the fill. The fill then covers the inner
						// half of the stroke, leaving only the outer part as the border.
						drawingPath.AddString(Text, drawingFont.FontFamily, (int)drawingFont.Style, emSize, new Rectangle(0, 0, this.Width, this.Height), sf);
						e.Graphics.DrawPath(borderPen, drawingPath);
					}
					
					// Fill the resulting path of the text
					drawingPath.Reset();
					drawingPath.AddString(Text, drawingFont.FontFamily,
					                      (int)drawingFont.Style, emSize, new Rectangle(0,0, this.Width, this.Height), sf);
					e.Graphics.FillPath(drawingForeColorBrush, drawingPath);
					
					firstRenderingAttemptSucceeded = true;
				}
			} 
			catch (System.Exception)
			{
			}
			
			// Runs when the path route was skipped or threw any exception.
			if (!firstRenderingAttemptSucceeded)
			{
				// Only turn off anti-aliasing (switch to screen fonts) if changing the smoothing mode
				// to none would make no difference. That is, if the font size is 10 or less.
				e.Graphics.TextRenderingHint = (drawingFont.Size < 10.0f || this.forceScreenFontsOnly) ? TextRenderingHint.ClearTypeGridFit : TextRenderingHint.AntiAlias;
				e.Graphics.DrawString(Text, drawingFont, BrushCache.GetBrushForColor(this.ForeColor), new Rectangle(0, 0, this.Width, this.Height), sf);
			}
		}

		private StringFormat getStringFormat()
		{
			// LineLimit shows only whole lines when wrapping. Without wrapping, NoClip lets text
			// draw past the layout rectangle.
			StringFormat sf =
				(this.WordWrap)
					? new StringFormat(StringFormatFlags.LineLimit)
					: new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);

			if (!this.AutoSize) // only applies if we're controlling the width and height
			{
				#region Set up horizontal alignment
				if (this.TextAlign == ContentAlignment.TopLeft || this.TextAlign == ContentAlignment.MiddleLeft || this.TextAlign == ContentAlignment.BottomLeft)
				{
					sf.Alignment = StringAlignment.Near;
				}
				else if (this.TextAlign == ContentAlignment.TopCenter || this.TextAlign == ContentAlignment.MiddleCenter || this.TextAlign == ContentAlignment.BottomCenter)
				{
					sf.Alignment = StringAlignment.Center;
				}
				else
				{
					// The right column, and any other value, aligns far.
					sf.Alignment = StringAlignment.Far;
				}
				#endregion

				#region Vertical alignment
				if (this.TextAlign == ContentAlignment.TopLeft || this.TextAlign == ContentAlignment.TopCenter || this.TextAlign == ContentAlignment.TopRight)
				{
					sf.LineAlignment = StringAlignment.Near;
				}
				else if (this.TextAlign == ContentAlignment.MiddleLeft || this.TextAlign == ContentAlignment.MiddleCenter || this.TextAlign == ContentAlignment.MiddleRight)
				{
					sf.LineAlignment = StringAlignment.Center;
				}
				else
				{
					sf.LineAlignment = StringAlignment.Far;
				}
				#endregion
			}
			sf.Trimming = this.trimmingMode;
			return sf;
		}

		private Font getDesiredFont()
		{
			Font drawingFont;
			if (this.customFont != null)
			{
				try
				{
					// The custom font is taken at the label's Font size. Any failure falls back to
					// the label's own Font.
					drawingFont = FontHub.MainInstance.GetFont(this.customFont, this.Font.Size);
				}
				catch
				{
					drawingFont = this.Font;
				}
			}
			else
			{
				drawingFont = this.Font;
			}
			return drawingFont;
		}

		/// <summary>
		/// Converts a font size in typographical points to pixels for the given graphics context.
		/// </summary>
		/// <param name="graphics">Graphics context onto which to draw</param>
		/// <param name="sizeInPoints">Number of typographical points</param>
		/// <returns>Font size in pixels</returns>
		private static float convertFontPointsToPixels(Graphics graphics, float sizeInPoints)
		{
			// There are 72 points per inch.
			return (graphics.DpiY * sizeInPoints / 72f);
		}
		#endregion
	}
}
