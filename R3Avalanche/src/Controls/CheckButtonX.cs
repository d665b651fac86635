/*
 * A Krypton check button whose image, bold title and grey description are painted by its own
 * OnPaint into fixed rectangles, while the base class paints only the background and border. The
 * constructor empties the base Values so the base paint adds no content of its own, sets default
 * layout rectangles and fonts, and sets palette colours for the normal, pressed, tracking, focus
 * and checked states. Setting XImage also builds a greyed copy that is drawn while the control is
 * disabled. Every X property setter calls Invalidate so the next paint uses the new value. The
 * palette and Values properties are re-declared so the designer neither shows nor serializes them,
 * leaving the constructor's palette in force.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using ComponentFactory.Krypton.Toolkit;

namespace R3.Avalanche.Controls
{
    /// <summary>
    /// A Krypton check button which draws its own image, text and extra text description.
    /// </summary>
    public class CheckButtonX : KryptonCheckButton
    {

        #region constructor

        public CheckButtonX()
        {
            // Clearing base text, extra text and image keeps the base paint from drawing content
            // under the custom-drawn elements.
            base.Text = "";
            this.Values.Text = "";
            this.Values.ExtraText = "";
            this.Values.Image = null;

            // Default layout: a 48x48 image at x 10, with both text areas starting at x 76, 18
            // pixels past the image's right edge; the title spans y 14 to 31 and the description y
            // 31 to 64, directly below it.
            this.xImageArea = new Rectangle(10, 13, 48, 48);
            this.xText = "Text";
            this.xTextColor = Color.FromArgb(50, 50, 50);
            this.xTextFont = new Font("Segoe UI", 10, FontStyle.Bold);
            this.xTextArea = new Rectangle(76, 14, 200, 17);
            this.xExtraText = "Extra Text Description";
            this.xExtraTextColor = Color.FromArgb(115, 115, 115);
            this.xExtraTextFont = new Font("Segoe UI", 9f, FontStyle.Regular);
            this.xExtraTextArea = new Rectangle(76, 31, 200, 33);


            // The palette values below give each visual state its background gradient and border;
            // the checked states use warm orange tones so a checked button stands apart from the
            // blue and white unchecked states.
            this.OverrideDefault.Back.Color1 = Color.White;
            this.OverrideDefault.Back.Color2 = Color.LightBlue;
            this.OverrideDefault.Back.ColorStyle = PaletteColorStyle.ExpertSquareHighlight2;

            this.OverrideFocus.Back.Color1 = Color.FromArgb(255, 248, 210);
            this.OverrideFocus.Back.Color2 = Color.FromArgb(255, 192, 128);
            this.OverrideFocus.Border.DrawBorders = PaletteDrawBorders.All;
            this.OverrideFocus.Border.Width = 1;
            this.OverrideFocus.Content.DrawFocus = InheritBool.True;

            this.StateCheckedNormal.Back.Color1 = Color.FromArgb(255, 232, 168);
            this.StateCheckedNormal.Back.Color2 = Color.FromArgb(255, 211, 91);
            this.StateCheckedNormal.Back.ColorStyle = PaletteColorStyle.OneNote;
            this.StateCheckedNormal.Border.Color1 = Color.FromArgb(255, 210, 87);
            this.StateCheckedNormal.Border.ColorStyle = PaletteColorStyle.Solid;
            this.StateCheckedNormal.Border.DrawBorders = PaletteDrawBorders.All;

            this.StateCheckedPressed.Back.Color1 = Color.FromArgb(255, 228, 190);
            this.StateCheckedPressed.Back.Color2 = Color.FromArgb(255, 180, 100);
            this.StateCheckedPressed.Back.ColorStyle = PaletteColorStyle.ExpertPressed;
            this.StateCheckedPressed.Back.Draw = InheritBool.True;
            this.StateCheckedPressed.Border.Color1 = Color.DarkOrange;
            this.StateCheckedPressed.Border.ColorStyle = PaletteColorStyle.Solid;
            this.StateCheckedPressed.Border.Draw = InheritBool.True;
            this.StateCheckedPressed.Border.DrawBorders = PaletteDrawBorders.All;

            this.StateCheckedTracking.Back.Color2 = Color.LightBlue;
            this.StateCheckedTracking.Back.ColorStyle = PaletteColorStyle.ExpertTracking;
            this.StateCheckedTracking.Border.Color1 = Color.DarkOrange;
            this.StateCheckedTracking.Border.ColorStyle = PaletteColorStyle.Solid;
            this.StateCheckedTracking.Border.Draw = InheritBool.True;
            this.StateCheckedTracking.Border.DrawBorders = PaletteDrawBorders.All;

            this.StateCommon.Back.Color1 = Color.White;
            this.StateCommon.Back.Color2 = Color.AliceBlue;
            this.StateCommon.Border.Color1 = Color.FromArgb(200, 200, 200);
            this.StateCommon.Border.ColorStyle = PaletteColorStyle.Solid;
            this.StateCommon.Border.DrawBorders = PaletteDrawBorders.All;
            this.StateCommon.Border.Rounding = 4;
            this.StateCommon.Border.Width = 1;

            this.StatePressed.Back.Color1 = Color.White;
            this.StatePressed.Back.Color2 = Color.AliceBlue;
            this.StatePressed.Back.ColorStyle = PaletteColorStyle.ExpertPressed;
            this.StatePressed.Border.Color1 = Color.FromArgb(64, 64, 64);
            this.StatePressed.Border.ColorStyle = PaletteColorStyle.Solid;
            this.StatePressed.Border.Draw = InheritBool.True;
            this.StatePressed.Border.DrawBorders = PaletteDrawBorders.All;
            this.StatePressed.Border.Width = 1;

            this.StateTracking.Back.Color2 = Color.LightBlue;
            this.StateTracking.Border.Color1 = Color.LightSlateGray;
            this.StateTracking.Border.Color2 = Color.LightSlateGray;
            this.StateTracking.Border.Draw = InheritBool.True;
            this.StateTracking.Border.DrawBorders = PaletteDrawBorders.All;
            this.StateTracking.Border.Width = 1;


        }

        #endregion



        #region X Customization

        /// <summary>
        /// xImage is kept as given, while xImageDisabled is created and disposed here whenever
        /// xImage changes.
        /// </summary>
        Image xImage;
        Image xImageDisabled;

        [DefaultValue(null)]
        public Image XImage
        {
            get
            {
                return xImage;
            }
            set
            {
                // The disabled copy is rebuilt only when a different image reference is assigned;
                // assigning the same image again just repaints.
                if (xImage != value)
                {
                    if (xImageDisabled != null)
                    {
                        xImageDisabled.Dispose();
                        xImageDisabled = null;
                    }
                    xImage = value;

                    if (xImage != null)
                    {
                        // The greyed copy has the same size as the source and is drawn by
                        // ControlPaint.DrawImageDisabled onto a transparent background.
                        xImageDisabled = new Bitmap(xImage.Width, xImage.Height);
                        using (Graphics g = Graphics.FromImage(xImageDisabled))
                        {
                            ControlPaint.DrawImageDisabled(g, xImage, 0, 0, Color.Transparent);
                        }
                    }
                }
                Invalidate();
            }
        }

        Rectangle xImageArea;

        public Rectangle XImageArea
        {
            get { return xImageArea; }
            set { xImageArea = value; Invalidate(); }
        }

        string xText;

        [DefaultValue("")]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public string XText
        {
            get { return xText; }
            set { xText = value; Invalidate(); }
        }

        Color xTextColor;

        public Color XTextColor
        {
            get { return xTextColor; }
            set { xTextColor = value; Invalidate(); }
        }

        Font xTextFont;

        public Font XTextFont
        {
            get { return xTextFont; }
            set { xTextFont = value; Invalidate(); }
        }

        Rectangle xTextArea;

        public Rectangle XTextArea
        {
            get { return xTextArea; }
            set { xTextArea = value; Invalidate(); }
        }

        string xExtraText;

        [DefaultValue("")]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public string XExtraText
        {
            get { return xExtraText; }
            set { xExtraText = value; Invalidate(); }
        }

        Color xExtraTextColor;

        public Color XExtraTextColor
        {
            get { return xExtraTextColor; }
            set { xExtraTextColor = value; Invalidate(); }
        }

        Font xExtraTextFont;

        public Font XExtraTextFont
        {
            get { return xExtraTextFont; }
            set { xExtraTextFont = value; Invalidate(); }
        }

        Rectangle xExtraTextArea;

        public Rectangle XExtraTextArea
        {
            get { return xExtraTextArea; }
            set { xExtraTextArea = value; Invalidate(); }
        }

        #endregion


        #region ButtonX Rendering

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            Graphics g = pe.Graphics;


            //Display Button Image
            if (xImage != null)
            {
                // The image is scaled to fill xImageArea, whatever its own size.
                g.DrawImage(Enabled ? xImage : xImageDisabled, xImageArea);
            }


            //Display Button Text
            g.TextRenderingHint = xTextFont.SizeInPoints > 10 ? System.Drawing.Text.TextRenderingHint.AntiAliasGridFit : System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // The rendering hint set just above uses anti-aliasing for fonts over 10 points and
            // ClearType otherwise, so the default 10-point bold title uses ClearType; an empty or
            // null title is skipped.
            if (!string.IsNullOrEmpty(xText))
            {
                // When disabled, the title colour is lightened with ControlPaint.Light instead of
                // being swapped for a fixed grey.
                Color textColor = (Enabled ? xTextColor : ControlPaint.Light(xTextColor));
                g.DrawString(
                    xText,
                    xTextFont,
                    new SolidBrush(textColor),
                    xTextArea
                    );
            }


            //Display Button Extra Text
            g.TextRenderingHint = xExtraTextFont.SizeInPoints > 10 ? System.Drawing.Text.TextRenderingHint.AntiAliasGridFit : System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // The description gets its own rendering hint from its own font size; the default
            // 9-point font uses ClearType, and an empty description is skipped.
            if (!string.IsNullOrEmpty(xExtraText))
            {
                // The description is lightened the same way as the title when the control is
                // disabled.
                Color textColor = (Enabled ? xExtraTextColor : ControlPaint.Light(xExtraTextColor));
                g.DrawString(
                    xExtraText,
                    xExtraTextFont,
                    new SolidBrush(textColor),
                    xExtraTextArea
                    );
            }

        }
        #endregion

        #region Hide Base Listed Attributes

        //Disabling some properties which won't work with a property designer


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new PaletteTriple StateTracking
        {
            // Each re-declared property returns the base object unchanged, so code can still read
            // and adjust it; only the designer stops showing and serializing it.
            get{ return base.StateTracking; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new PaletteTriple StatePressed
        {
            get { return base.StatePressed; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new PaletteTripleRedirect StateCommon
        {
            get { return base.StateCommon; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new PaletteTriple StateDisabled
        {
            get { return base.StateDisabled; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new PaletteTriple StateNormal
        {
            get { return base.StateNormal; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new PaletteTriple StateCheckedTracking
        {
            get { return base.StateCheckedTracking; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new PaletteTriple StateCheckedNormal
        {
            get { return base.StateCheckedNormal; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new PaletteTriple StateCheckedPressed
        {
            get { return base.StateCheckedPressed; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new PaletteTripleRedirect OverrideFocus
        {
            get { return base.OverrideFocus; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new PaletteTripleRedirect OverrideDefault
        {
            get { return base.OverrideDefault; }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new ButtonValues Values
        {
            // Values is hidden as well because the base text and image it holds are left empty,
            // and the visible content comes from the X properties.
            get { return base.Values; }
        }

        /// <summary>
        /// The setter writes to xText, so assigning Text changes the custom-drawn title, while the
        /// getter still returns base.Text, which the constructor set to an empty string.
        /// </summary>
        [DefaultValue("")]
        public override string Text
        {
            get { return base.Text; }
            set { xText = value; }
        }
        #endregion

    }
}
