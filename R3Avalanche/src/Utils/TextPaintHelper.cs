using System.Collections.Generic;
using System.Drawing;
using NHibernate.Linq;
using Font = System.Drawing.Font;
using System.Linq;
using R3.Avalanche.Controls;
using R3.Avalanche.UI;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Intended to provide a general-purpose container class for multi-line blocks of text that can be
	/// measured and then painted, in situations where this type of situation is required over and over again
	/// (e.g. tooltips, or in grid rows). Contains methods to allow for easy piecemeal construction.
	/// </summary>
	public partial class TextPaintHelper
	{
		/// <summary>
		/// Pixel offsets subtracted from the width before wrapping. For example, width 200, indent
		/// 10 and a bullet give 200 - 10 - 3 - 5 - 16 = 166.
		/// </summary>
		private const int LEFT_MARGIN = 3,
					  RIGHT_MARGIN = 5,
					  BULLET_INDENT = 16;
		/// <summary>
		/// Every read and write of lines takes linesLock, so lines can be added on one thread while
		/// another measures or paints.
		/// </summary>
		private readonly List<ITextPaintHelperElement> lines;
		private readonly object linesLock = new object();

		public TextPaintHelper()
		{
			lines = new List<ITextPaintHelperElement>();
		}

		public void Reset()
		{
			lock(linesLock)
			{
				lines.Clear();
			}
		}

		public void AddGap( int gapHeight )
		{
			lock(linesLock)
			{
				lines.Add( new TextGap( gapHeight ) );
			}
		}

		public void AddHorizontalRule( int indent )
		{
			lock(linesLock)
			{
				lines.Add( new HorizontalRule( indent, Color.LightGray ) );
			}
		}

		public void AddHorizontalRule( int indent, Color color )
		{
			lock(linesLock)
			{
				lines.Add( new HorizontalRule( indent, color ) );
			}
		}

		/// <summary>
		/// Convenience function that simply uses Near alignment.
		/// </summary>
		public void AddLine( int lineIndent, string textLine, Font textFont, Color textColor )
		{
			AddLine( lineIndent, textLine, textFont, textColor, StringFormats.LeftTopAlign );
		}

		public void AddLine( string lineId, int lineIndent, string textLine, Font textFont, Color textColor )
		{
			AddLine( lineId, lineIndent, textLine, textFont, textColor, StringFormats.LeftTopAlign );
		}

		public void AddLine( int lineIndent, string textLine, Font textFont, Color textColor, StringFormat stringFormat )
		{
			lock (linesLock)
			{
				lines.Add( new TextLineDetails( null, lineIndent, textLine, textFont, textColor, stringFormat ) );
			}
		}

		public void AddLine( string lineId, int lineIndent, string textLine, Font textFont, Color textColor, Color bulletColor , int bulletSize)
		{
			lock (linesLock)
			{
				lines.Add( new TextLineDetails( lineId, lineIndent, textLine, textFont, textColor , bulletColor, bulletSize, StringFormats.LeftTopAlign) );
			}
		}

		public void AddLine( string lineId, int lineIndent, string textLine, Font textFont, Color textColor, StringFormat stringFormat )
		{
			lock (linesLock)
			{
				lines.Add( new TextLineDetails( lineId, lineIndent, textLine, textFont, textColor, stringFormat) );
			}
		}
		
		/// <summary>
		/// Calculates the height required to display the text contained within this panel specified at a given
		/// width. Uses the supplied graphics context to do the measurements and indentations.
		/// </summary>
		public int CalculateHeight( Graphics g, int fullWidth )
		{
			// This must advance by exactly the same amounts as yPos in PaintTo, or the painted
			// text outgrows the measured height.
			int targetTotalHeight = 0;

			lock (linesLock)
			{
				foreach ( ITextPaintHelperElement line in lines )
				{
					if ( line is TextLineDetails )
					{
						TextLineDetails det = line as TextLineDetails;
						int adjustedTargetRegionWidth = fullWidth - det.LineIndent - LEFT_MARGIN - RIGHT_MARGIN;
						if ( det.ShowBullet )
						{
							adjustedTargetRegionWidth = adjustedTargetRegionWidth - BULLET_INDENT;
						}
						// Passing a width makes MeasureString wrap the text, so a long line
						// returns the height of all its wrapped rows.
						var stringSize = g.MeasureString( det.TextToMeasure, det.TextFont, adjustedTargetRegionWidth );
						// Rounds each line up, e.g. 13.2 becomes 14, so fractional heights never
						// add up short.
						targetTotalHeight += (int) System.Math.Ceiling( stringSize.Height );
					}
					else if ( line is TextGap )
					{
						targetTotalHeight += (line as TextGap).GapHeight;
					}
					else if ( line is HorizontalRule )
					{
						targetTotalHeight += 1; // not adjusted for current scaling to maintain 1px height, but don't see why it'd be needed
					}
				}
			}
			return targetTotalHeight;
		}
		
		private Font scaleFontForCurrentDPI( Graphics g, Font font )
		{
			float dpiRatio = g.DpiX / 96f;
			return FontHub.MainInstance.GetFont( font.Name, font.Size * dpiRatio, font.Style );
		}



		/// <summary>
		/// Calculates the width required to display the text contained within this panel. Uses the supplied
		/// graphics context to do the measurements and indentations.
		/// This is used by the FavoritesPanel in the EditorWorkspace of the Designer project and **must** remain public
		/// to avoid an unnecessary NGEN rebuild to the entire Designer project.
		/// </summary>
		public int CalculateWidth( Graphics g, int fullWidth )
		{
			int targetTotalWidth = 0;

			lock (linesLock)
			{
				foreach ( ITextPaintHelperElement line in lines )
				{
					if ( line is TextLineDetails )
					{
						TextLineDetails det = line as TextLineDetails;
						int adjustedTargetRegionWidth = fullWidth - det.LineIndent - LEFT_MARGIN - RIGHT_MARGIN;
						if ( det.ShowBullet )
						{
							adjustedTargetRegionWidth = adjustedTargetRegionWidth - BULLET_INDENT;
						}
						var stringSize = g.MeasureString( det.TextToMeasure, det.TextFont, adjustedTargetRegionWidth );
						// Math.Max returns a float here, and the cast truncates it, e.g. 120.7
						// becomes 120.
						targetTotalWidth = (int) System.Math.Max( targetTotalWidth, stringSize.Width );
					}
					// gaps and rules do not affect the width, so they are ignored
				}
			}

			return targetTotalWidth;
		}

		public void PaintTo( Graphics g, Rectangle b, bool selected )
		{
			PaintTo( g, b, selected, null );
		}

		public void PaintTo( Graphics g, Rectangle b, bool selected, TextLineBackgroundPainter bg_painter )
		{
			int yPos = 0;

			lock (linesLock)
			{
				foreach ( ITextPaintHelperElement line in lines )
				{
					// This is reapplied for every element, so a hint changed while drawing the
					// previous element does not carry over.
					g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
					if ( line is TextLineDetails )
					{
						TextLineDetails det = line as TextLineDetails;
						int adjustedTargetRegionWidth = b.Width - det.LineIndent - LEFT_MARGIN - RIGHT_MARGIN;
						if ( det.ShowBullet )
						{
							adjustedTargetRegionWidth = adjustedTargetRegionWidth - BULLET_INDENT;
						}
						var stringSize = g.MeasureString( det.TextToMeasure, det.TextFont, adjustedTargetRegionWidth );

						var solidBrush = BrushCache.GetBrushForColor( det.TextColor );

						// Text shifts right by the bullet indent, and the bullet is drawn inside
						// that reserved space.
						int bullet_to_text = det.ShowBullet ? BULLET_INDENT : 0;

						var textbound = new Rectangle( b.Left + LEFT_MARGIN + det.LineIndent + bullet_to_text, b.Top + yPos,
							adjustedTargetRegionWidth, b.Height );
						if ( det.ShowBullet )
						{
							// The bullet sits 2 px below the line top. The default size of 8 fits
							// within the 16 px indent.
							Rectangle cbound = new Rectangle( textbound.Left - BULLET_INDENT, textbound.Top + 2, det.BulletSize, det.BulletSize );
							g.FillRectangle( BrushCache.GetBrushForColor( det.BulletColor), cbound );
						}
						// Backgrounds are painted only for lines with an id, and before
						// DrawString, so the text lands on top. The painter gets the text
						// rectangle, which excludes the bullet.
						if ( bg_painter != null && det.LineId != null )
						{
							bg_painter.Invoke( g, textbound, selected, det.LineId );
						}
						g.DrawString( det.TextLine, det.TextFont, solidBrush, textbound,
							det.TextAlign );
						yPos += (int) System.Math.Ceiling( stringSize.Height );
					}
					else if ( line is TextGap )
					{
						yPos += ( line as TextGap ).GapHeight;
					}
					else if ( line is HorizontalRule )
					{
						HorizontalRule hr = line as HorizontalRule;
						Pen pen = new Pen( hr.Color );

						// The rule spans the bounds, inset by Indent on both sides.
						g.DrawLine( pen , b.Left + hr.Indent, b.Top + yPos, b.Right - hr.Indent, b.Top + yPos );
						yPos += 1; // not adjusted for current scaling to maintain 1px height, but don't see why it'd be needed
					}
				}
			}
		}

		#region Nested type: HorizontalRule

		/// <summary>
		/// Occupies exactly 1 px of height in both measuring and painting.
		/// </summary>
		internal class HorizontalRule: ITextPaintHelperElement
		{
			private readonly Color color;
			private readonly int indent;

			public HorizontalRule( int indent, Color color )
			{
				this.indent = indent;
				this.color = color;
			}

			public int Indent
			{
				get { return indent; }
			}

			public Color Color
			{
				get { return color; }
			}
		}

		#endregion

		#region Nested type: TextGap

		/// <summary>
		/// Fixed pixel height; it is not scaled for DPI.
		/// </summary>
		internal class TextGap: ITextPaintHelperElement
		{
			private readonly int gapHeight;

			public TextGap( int gapHeight )
			{
				this.gapHeight = gapHeight;
			}

			public int GapHeight
			{
				get { return gapHeight; }
			}
		}

		#endregion

		#region Nested type: TextLineDetails

		internal class TextLineDetails: ITextPaintHelperElement
		{
			private readonly string lineId;
			private readonly int lineIndent;
			private readonly string textLine;
			private readonly Font textFont;
			private readonly Color textColor;
			private readonly StringFormat textAlign;
			private readonly Color bulletColor = Color.Transparent;
			private readonly int bulletSize = 8;

			/// <summary>
			/// Lines added without a bullet get Color.Transparent, which is what turns ShowBullet
			/// off and removes the bullet indent.
			/// </summary>
			public TextLineDetails( string lineId, int lineIndent, string textLine, Font textFont, Color textColor, StringFormat textAlign )
				: this( lineId, lineIndent, textLine, textFont, textColor, Color.Transparent, 0, textAlign )
			{
			}

			public TextLineDetails( string lineId, int lineIndent, string textLine, Font textFont, Color textColor, Color bulletColor, int bulletSize, StringFormat align )
			{
				this.lineId = lineId;
				this.lineIndent = lineIndent;
				this.textLine = textLine;
				this.textFont = textFont;
				this.textColor = textColor;
				this.bulletColor = bulletColor;
				this.bulletSize = bulletSize;
				textAlign = align;
			}

			public string LineId
			{
				get { return lineId; }
			}

			public int LineIndent
			{
				get { return lineIndent; }
			}

			public string TextLine
			{
				get { return textLine; }
			}

			public string TextToMeasure
			{
				get
				{
					// when measuring, we need to ignore null/empty lines or they don't take up any space
					// since the | character is pretty much a consistent height, with a bit of extra space at the bottom, this should handle the linebreaks we need
					// for centred text, maybe it could screw you up slightly, but we don't use that code anyway (at this time)
					if ( textLine == null || textLine.Trim() == "" )
					{
						return "|";
					}
					return textLine;
				}
			}

			public Font TextFont
			{
				get { return textFont; }
			}

			public Color TextColor
			{
				get { return textColor; }
			}

			public StringFormat TextAlign
			{
				get { return textAlign; }
			}

			public bool ShowBullet
			{
				// Color equality also compares known-colour identity, so an ARGB colour with zero
				// alpha that is not Color.Transparent still shows a bullet.
				get { return bulletColor != Color.Transparent; }
			}

			public Color BulletColor
			{
				get { return bulletColor; }
			}

			public int BulletSize
			{
				get { return bulletSize; }
			}
		}

		#endregion
	}
}
