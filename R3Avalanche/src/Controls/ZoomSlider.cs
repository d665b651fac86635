/*
 * A WinForms slider whose value is clamped to 0..1 and shown as a draggable thumb over a track
 * with ticks. The value and the thumb's pixel position sliderLeft are kept in step both ways:
 * setting Value recomputes sliderLeft through updateSlider, while a drag sets sliderLeft from the
 * mouse and derives Value from it. A click beside the thumb moves Value by LargeStep. Painting
 * draws the skin or a gradient with lines and widening ticks, then the thumb only while enabled,
 * as the ButtonUp or ButtonOver image or as a drawn button face.
 */
using R3.Avalanche.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace R3.Avalanche.Controls
{
	[DesignerCategory( "code" )]
	public class ZoomSlider : Control
	{
		/// <summary>
		/// Raised with null event args, and only when Value really changes after clamping.
		/// </summary>
		public event EventHandler ValueChanged;

		public ZoomSlider()
		{
			InitializeComponent();
			// Double buffering with all painting in WM_PAINT keeps the repaint on every drag move
			// from flickering, and ResizeRedraw redraws the centred ticks on resize.
			SetStyle( ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
				ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true );
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.BackColor = Color.DimGray;
			this.Size = new Size( 704, 56 );
			this.SizeChanged += new EventHandler( this.ZoomSlider_SizeChanged );
			this.MouseUp += new MouseEventHandler( this.ZoomSlider_MouseUp );
			this.Paint += new PaintEventHandler( this.ZoomSlider_Paint );
			this.MouseMove += new MouseEventHandler( this.ZoomSlider_MouseMove );
			this.MouseDown += new MouseEventHandler( this.ZoomSlider_MouseDown );
		}

		private Image buttonUp;
		private Image buttonOver;
		private Skin backgroundSkin;

		private double currentValue;
		/// <summary>
		/// sliderLeft is the thumb's left edge in pixels. sliderWidth is the ButtonUp image width,
		/// or 20 without an image.
		/// </summary>
		private int sliderLeft;
		private int sliderWidth;
		/// <summary>
		/// The grab point's offset inside the thumb, so the thumb does not jump under the cursor
		/// when a drag starts.
		/// </summary>
		private int dragStartX;

		private bool dragging;
		private bool mouseOver;

		private int eX;

		/// <summary>
		/// Steps are in units of the 0..1 value, so 0.01 moves it by one percent per click.
		/// </summary>
		private double largeStep = 0.01;
		private double smallStep = 0.001;

		public double Value
		{
			get { return currentValue; }
			set
			{
				// Clamping happens before the comparison, so setting 1.5 while already at 1 raises
				// no event.
				if( value < 0 )
					value = 0;
				if( value > 1 )
					value = 1;
				if( currentValue != value )
				{
					currentValue = value;
					// updateSlider calls Refresh, so the thumb is repainted before listeners run.
					this.updateSlider();
					if( this.ValueChanged != null )
					{
						this.ValueChanged( this, null );
					}
				}
			}
		}

		public Image ButtonUp
		{
			get { return this.buttonUp; }
			set { this.buttonUp = value; }
		}

		public Image ButtonOver
		{
			get { return this.buttonOver; }
			set { this.buttonOver = value; }
		}

		public Skin BackgroundSkin
		{
			get { return backgroundSkin; }
			set { backgroundSkin = value; }
		}

		public double LargeStep
		{
			get { return largeStep; }
			set { largeStep = value; }
		}

		public double SmallStep
		{
			get { return smallStep; }
			set { smallStep = value; }
		}

		#region Event handlers

		private void ZoomSlider_MouseDown( object sender, MouseEventArgs e )
		{
			// A press inside the thumb starts a drag. A press exactly at sliderLeft + sliderWidth
			// matches none of the three branches and does nothing.
			if( e.X >= sliderLeft && e.X < sliderLeft + sliderWidth )
			{
				dragStartX = e.X - sliderLeft;
				dragging = true;
				this.Invalidate();
			}
			else if( e.X > sliderLeft + sliderWidth )
			{
				this.Value += largeStep;
			}
			else if( e.X < sliderLeft )
			{
				this.Value -= largeStep;
			}
		}

		private void ZoomSlider_MouseMove( object sender, MouseEventArgs e )
		{
			if( dragging )
			{
				eX = e.X;
				// The thumb's left edge is clamped to 0..InnerRectangle.Width - sliderWidth, and
				// Value becomes its fraction of that travel.
				sliderLeft = e.X - dragStartX;
				if( sliderLeft < 0 )
					sliderLeft = 0;
				else if( sliderLeft > this.InnerRectangle.Width - sliderWidth )
				{
					sliderLeft = this.InnerRectangle.Width - sliderWidth;
				}
				this.Value = sliderLeft / ( ( double )this.InnerRectangle.Width - ( double )sliderWidth );
			}
			else
			{
				if( !mouseOver && e.X >= sliderLeft && e.X < sliderLeft + sliderWidth )
				{
					mouseOver = true;
					this.Invalidate();
				}
				else if( mouseOver && e.X < sliderLeft || e.X >= sliderLeft + sliderWidth )
				{
					mouseOver = false;
					this.Invalidate();
				}
			}
		}

		private void ZoomSlider_MouseUp( object sender, MouseEventArgs e )
		{
			// Any mouse-up ends the drag and repaints the thumb without its pressed look.
			dragging = false;
			this.Invalidate();
		}

		private void ZoomSlider_Paint( object sender, PaintEventArgs e )
		{
			this.paintBackground( e.Graphics );
			// A disabled slider shows only the track.
			if( this.Enabled )
				this.paintSlider( e.Graphics );
		}

		private void ZoomSlider_SizeChanged( object sender, EventArgs e )
		{
			this.updateSlider();
		}

		protected override void OnMouseLeave( EventArgs e )
		{
			base.OnMouseLeave( e );
			// Leaving the control clears the hover state, since a MouseMove outside the thumb may
			// never arrive.
			if( this.mouseOver == true )
			{
				this.mouseOver = false;
				this.Invalidate();
			}
		}
		#endregion

		#region Utilities
		private void updateSlider()
		{
			double x;
			// The thumb width is read here, so a new ButtonUp image only takes effect on the next
			// value or size change.
			x = sliderWidth = ( buttonUp != null ) ? buttonUp.Width : 20;
			// With value 0.5, Width 704 (inner width 703) and a 20-pixel thumb, sliderLeft is
			// (int)(0.5 * 683) = 341.
			sliderLeft = ( int )( currentValue * ( this.InnerRectangle.Width - x ) );
			this.Refresh();
		}

		private Rectangle InnerRectangle
		{
			get
			{
				// The origin is offset by one pixel, and Width - 1 is the span the thumb travels
				// over.
				return new Rectangle( 1, 1, this.Width - 1, this.Height - 1 );
			}
		}

		#endregion

		#region Paint helpers

		private void paintSlider( Graphics g )
		{
			// Without a skin, the thumb is a button face inset one pixel inside its border, and it
			// looks pressed while dragging.
			if( backgroundSkin == null )
			{
				Rectangle r = this.InnerRectangle;
				// draw slider
				RectangleF buttonRect = new RectangleF( r.Left + sliderLeft, 2f, sliderWidth, (float)this.Height - 4 );
				buttonRect.Width--;
				buttonRect.Height--;
				RectangleF interiorRect = new RectangleF( buttonRect.Left + 1, buttonRect.Top + 1, buttonRect.Width - 1, buttonRect.Height - 1 );
				ControlUtils.DrawButtonFace( g, interiorRect, true, dragging );
				ControlUtils.DrawButtonBorder( g, buttonRect );
			}
			else
			{
				// With a skin, the over image shows while hovering or dragging, centred
				// vertically. Without an image, a plain face is drawn at sliderLeft with no
				// inner-rectangle offset.
				Image buttonToDraw = ( dragging || mouseOver ) ? this.buttonOver : this.buttonUp;
				if( buttonToDraw != null )
				{
					int ty = ( this.Height - buttonToDraw.Height ) / 2;
					g.DrawImage( buttonToDraw, sliderLeft, ty );
				}
				else
				{
					ControlUtils.DrawButtonFace( g, new RectangleF( sliderLeft, 3, sliderWidth, this.Height - 6 ), true, dragging );
				}
			}
		}

		private void paintBackground( Graphics g )
		{
			if( backgroundSkin != null )
			{
				backgroundSkin.PaintTo( g, 0, 0, Width, Height );
			}
			else
			{
				//draw background
				GraphicsUtils.FillGradientRectangleAlongY(
					g, new RectangleF( 0, 0, this.Width, this.Height ),
					Color.Silver, Color.Gray );
			}

			// Draw background lines
			int base_y = this.Height / 2 - 2;
			// Two lines, dark then lighter, run across the track 5 pixels in from each side and
			// cross the lower part of the ticks.
			g.DrawLine( new Pen( Color.FromArgb( 86, 93, 110 ) ),
				5, base_y + 5, this.Width - 5, base_y + 5 );

			g.DrawLine( new Pen( Color.FromArgb( 72, 80, 97 ) ),
				5, base_y + 6, this.Width - 5, base_y + 6 );

			// Draw background ticks
			int wid = 0;
			// The first loop adds up tick widths starting at 7 and growing by 2 until the running
			// position passes Width - 30. The total is used to centre the ticks.
			int tick_wid = 7;
			int x1;
			// find total width of ticks
			for( x1 = 0; x1 < this.Width - 30; )
			{
				wid += tick_wid;
				tick_wid += 2;
				x1 += tick_wid;
			}
			// The tick run starts half of the leftover width in from the left edge.
			int x = ( this.Width - wid ) / 2;

			// draw ticks with increasing width and spacing
			for( tick_wid = 7; x < this.Width - 10; )
			{
				// Each tick is a dark one-pixel line with a lighter line beside it, 7 pixels tall.
				g.DrawLine( new Pen( Color.FromArgb( 68, 76, 96 ) ),
					x, base_y, x, base_y + 7 );
				g.DrawLine( new Pen( Color.FromArgb( 103, 112, 133 ) ),
					x + 1, base_y, x + 1, base_y + 7 );
				// The gap grows by 2 with each tick (9, 11, 13 and so on), so the spacing widens
				// to the right until x reaches Width - 10.
				x += ( tick_wid += 2 );
			}
		}
		#endregion
	}
}
