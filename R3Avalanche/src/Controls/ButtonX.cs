using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// Krypton button that leaves its own text and image blank and paints an XImage, a bold title
	/// and a grey description at fixed rectangles over the Krypton background and border.
	/// </summary>
	public class ButtonX : KryptonButton
	{
		#region Constructors

		/// <summary>
		/// Initialize a new instance of the ButtonX class.
		/// </summary>
		public ButtonX()
			: base()
		{
			#region Blank Text

			// Base text and values are blanked so Krypton draws only background and border;
			// everything shown inside comes from the X properties in OnPaint.
			base.Text = String.Empty;
			Values.Text = String.Empty;
			Values.ExtraText = String.Empty;
			Values.Image = null;

			#endregion

			#region XImage Properties

			// Default layout: the 48x48 image runs from x=10 to x=58, and both text rectangles
			// start at x=76, leaving an 18 px gap. The title spans y=14 to 31 and the description
			// starts at y=31, directly under it.
			xImageArea = new Rectangle(10, 13, 48, 48);

			#endregion

			#region Text Properties

			xText = "Text";
			xTextColor = Color.FromArgb(50, 50, 50);
			xTextFont = new Font("Segoe UI", 10.0F, FontStyle.Bold);
			xTextArea = new Rectangle(76, 14, 200, 17);
			xExtraText = "Extra Text Description";
			xExtraTextColor = Color.FromArgb(115, 115, 115);
			xExtraTextFont = new Font("Segoe UI", 9.0F, FontStyle.Regular);
			xExtraTextArea = new Rectangle(76, 31, 200, 33);

			#endregion

			#region Standard Krypton Properties

			// These go through the base palette objects; the public overrides further down hide
			// them from the designer but return the same objects.
			OverrideDefault.Back.Color1 = Color.White;
			OverrideDefault.Back.Color2 = Color.LightBlue;
			OverrideDefault.Back.ColorStyle = PaletteColorStyle.Linear;

			OverrideFocus.Back.Color1 = Color.FromArgb(255, 248, 210);
			OverrideFocus.Back.Color2 = Color.FromArgb(255, 192, 128);
			OverrideFocus.Border.DrawBorders = PaletteDrawBorders.All;
			OverrideFocus.Border.Width = 1;
			OverrideFocus.Content.DrawFocus = InheritBool.True;

			StateCommon.Back.Color1 = Color.White;
			StateCommon.Back.Color2 = Color.AliceBlue;
			StateCommon.Border.Color1 = Color.FromArgb(200, 200, 200);
			StateCommon.Border.ColorStyle = PaletteColorStyle.Solid;
			StateCommon.Border.DrawBorders = PaletteDrawBorders.All;
			StateCommon.Border.Rounding = 4;
			StateCommon.Border.Width = 1;

			StatePressed.Back.Color1 = Color.White;
			StatePressed.Back.Color2 = Color.AliceBlue;
			StatePressed.Back.ColorStyle = PaletteColorStyle.RadialGhostFill;
			StatePressed.Border.Color1 = Color.FromArgb(64, 64, 64);
			StatePressed.Border.ColorStyle = PaletteColorStyle.Solid;
			StatePressed.Border.Draw = InheritBool.True;
			StatePressed.Border.DrawBorders = PaletteDrawBorders.All;
			StatePressed.Border.Width = 1;

			StateTracking.Back.Color2 = Color.LightBlue;
			StateTracking.Border.Color1 = Color.LightSlateGray;
			StateTracking.Border.Color2 = Color.LightSlateGray;
			StateTracking.Border.Draw = InheritBool.True;
			StateTracking.Border.DrawBorders = PaletteDrawBorders.All;
			StateTracking.Border.Width = 1;

			#endregion
		}

		#endregion

		#region XImage Properties

		private Image xImage;
		/// <summary>
		/// Gets or sets the XImage to paint on the button instead of Values.Image
		/// </summary>
		[DefaultValue(null)]
		public Image XImage
		{
			get { return xImage; }
			set
			{
				// Only a different image rebuilds the disabled copy; assigning the same instance
				// just repaints.
				if (xImage != value)
				{
					#region Cleanup Disabled XImage

					// The greyed copy belongs to this control and is disposed here; the caller's
					// image is never disposed.
					if (xImageDisabled != null)
					{
						xImageDisabled.Dispose();
						xImageDisabled = null;
					}

					#endregion

					xImage = value;

					#region Reset Disabled XImage

					if (xImage != null)
					{
						// The greyed copy is rendered once at the image's own size, so OnPaint
						// only has to swap it in while disabled.
						xImageDisabled = new Bitmap(xImage.Width, xImage.Height);
						using (Graphics g = Graphics.FromImage(xImageDisabled))
						{
							ControlPaint.DrawImageDisabled(g, xImage, 0, 0, Color.Transparent);
						}
					}

					#endregion
				}
				this.Invalidate();
			}
		}

		private Image xImageDisabled;

		private Rectangle xImageArea;
		/// <summary>
		/// Gets or sets the area that the XImage paints on.
		/// </summary>
		public Rectangle XImageArea
		{
			get { return xImageArea; }
			set { xImageArea = value; this.Invalidate(); }
		}

		#endregion

		#region Text Properties

		private string xText;
		[Editor(typeof(System.ComponentModel.Design.MultilineStringEditor),
					typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue("")]
		/// <summary>
		/// Gets or sets the Text to paint on the button instead of Values.Text
		/// </summary>
		public string XText
		{
			get { return xText; }
			set { xText = value; this.Invalidate(); }
		}

		private Color xTextColor;
		/// <summary>
		/// Gets or sets the Color of the Text
		/// </summary>
		public Color XTextColor
		{
			get { return xTextColor; }
			set { xTextColor = value; this.Invalidate(); }
		}

		private Font xTextFont;
		/// <summary>
		/// Gets or sets the Font of the Text
		/// </summary>
		public Font XTextFont
		{
			get { return xTextFont; }
			set { xTextFont = value; this.Invalidate(); }
		}

		private Rectangle xTextArea;
		/// <summary>
		/// Gets or sets the region where the text prints.
		/// </summary>
		public Rectangle XTextArea
		{
			get { return xTextArea; }
			set { xTextArea = value; this.Invalidate(); }
		}

		private string xExtraText;
		[Editor(typeof(System.ComponentModel.Design.MultilineStringEditor),
					typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue("")]
		/// <summary>
		/// Gets or sets the ExtraText to paint on the button instead of Values.ExtraText
		/// </summary>
		public string XExtraText
		{
			get { return xExtraText; }
			set { xExtraText = value; this.Invalidate(); }
		}

		private Color xExtraTextColor;
		/// <summary>
		/// Gets or sets the Color of the ExtraText
		/// </summary>
		public Color XExtraTextColor
		{
			get { return xExtraTextColor; }
			set { xExtraTextColor = value; this.Invalidate(); }
		}

		private Font xExtraTextFont;
		/// <summary>
		/// Gets or sets the Font of the ExtraText
		/// </summary>
		public Font XExtraTextFont
		{
			get { return xExtraTextFont; }
			set { xExtraTextFont = value; this.Invalidate(); }
		}

		private Rectangle xExtraTextArea;
		/// <summary>
		/// Gets or sets the region where the extra text prints.
		/// </summary>
		public Rectangle XExtraTextArea
		{
			get { return xExtraTextArea; }
			set { xExtraTextArea = value; this.Invalidate(); }
		}

		/// <summary>
		/// Title and description keep separate hints so each can be tuned on its own.
		/// </summary>
		private TextRenderingHint xTextRenderingHint = TextRenderingHint.ClearTypeGridFit;
		/// <summary>
		/// Gets or sets the RenderingHint of the Text
		/// </summary>
		[DefaultValue(TextRenderingHint.ClearTypeGridFit)]
		public TextRenderingHint XTextRenderingHint
		{
			get { return xTextRenderingHint; }
			set { xTextRenderingHint = value; this.Invalidate(); }
		}

		private TextRenderingHint xExtraTextRenderingHint = TextRenderingHint.ClearTypeGridFit;
		/// <summary>
		/// Gets or sets the RenderingHint of the ExtraText
		/// </summary>
		[DefaultValue(TextRenderingHint.ClearTypeGridFit)]
		public TextRenderingHint XExtraTextRenderingHint
		{
			get { return xExtraTextRenderingHint; }
			set { xExtraTextRenderingHint = value; this.Invalidate(); }
		}

		#endregion

		#region Hider Krypton Properties (Hidden because they just complicate the designer)

		/// <summary>Common state values.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PaletteTriple StateTracking { get { return base.StateTracking; } }
		/// <summary>Common state values.</summary>  
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PaletteTriple StatePressed { get { return base.StatePressed; } }
		/// <summary>Common state values.</summary>  
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PaletteTripleRedirect StateCommon { get { return base.StateCommon; } }
		/// <summary>Common state values.</summary> 
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PaletteTriple StateDisabled { get { return base.StateDisabled; } }
		/// <summary>Common state values.</summary> 
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PaletteTriple StateNormal { get { return base.StateNormal; } }
		/// <summary>Gets access to the focus button render settings.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PaletteTripleRedirect OverrideFocus { get { return base.OverrideFocus; } }
		/// <summary>Gets access to the default button render settings.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PaletteTripleRedirect OverrideDefault { get { return base.OverrideDefault; } }
		/// <summary>Gets access to the button specific settings.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ButtonValues Values { get { return base.Values; } }

		#endregion

		#region Overrides

		/// <summary>
		/// Gets or sets the overall Text of the buttons.  XText is the XText version of this.
		/// </summary>
		[DefaultValue("")]
		public override string Text
		{
			// Text written here becomes the painted title via XText; base.Text stays blank so
			// Krypton draws no text of its own.
			get { return xText; }
			set { xText = value; this.Invalidate(); }
		}

		#endregion

		#region Updates

		protected override void OnPaint(PaintEventArgs pe)
		{
			// The base draws background and border first; the image and strings go on top.
			base.OnPaint(pe);

			Graphics g = pe.Graphics;

			if (xImage != null)
			{
				// Both the normal and greyed images are scaled into xImageArea, whatever their own
				// size.
				g.DrawImage(this.Enabled ? xImage : xImageDisabled, this.xImageArea);
			}

			// Each string sets its hint just before drawing, so the two can differ; the last hint
			// stays set on the paint Graphics.
			g.TextRenderingHint = xTextRenderingHint;

			if (!String.IsNullOrEmpty(xText))
			{
				// Disabled text is a lighter shade of its own colour rather than a fixed grey.
				// DrawString wraps within the rectangle and clips what does not fit, so a long
				// title loses lines instead of running into the description.
				Color color = this.Enabled ? xTextColor : ControlPaint.Light(xTextColor);
				g.DrawString(xText, xTextFont, new SolidBrush(color), xTextArea);
			}

			g.TextRenderingHint = xExtraTextRenderingHint;

			if (!String.IsNullOrEmpty(xExtraText))
			{
				Color color = this.Enabled ? xExtraTextColor : ControlPaint.Light(xExtraTextColor);
				g.DrawString(xExtraText, xExtraTextFont, new SolidBrush(color), xExtraTextArea);
			}
		}

		#endregion
	}
}
