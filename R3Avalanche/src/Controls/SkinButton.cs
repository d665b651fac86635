/*
 * Draws a push button either from a ButtonSkin looked up by id in SkinBank or, when no skin is
 * set, from colour fills and bevelled frames, with an optional glyph placed beside or around the
 * text. Mouse, keyboard and drag handlers only update the isButtonDown, isMouseOver and
 * stickyDownState flags and repaint. OnPaint then reads those flags to pick one background state
 * (pressed, highlighted, focused, normal or disabled) and computes glyph and text positions from
 * GlyphAlign. It draws background, glyph and text in that order. With StickyDownState set, the
 * pressed look survives release until SetDownState(false) or disabling clears it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace R3.Avalanche.Controls
{
    [DesignerCategory("Code")]
    [ToolboxItem(true)]
    public class SkinButton : AwareControl, IButtonControl
    {
        /// <summary>
        /// A null skin makes every paint helper fall back to ControlUtils drawing or to colour
        /// fills with bevelled frames.
        /// </summary>
        private ButtonSkin skin;
        /// <summary>
        /// Holds the id last accepted by SkinId; it stays unchanged when a lookup fails.
        /// </summary>
        private string skinId;
        private ButtonGlyph glyph;
        /// <summary>
        /// When true, releasing the mouse or key leaves isButtonDown set, so the button stays drawn
        /// as pressed until SetDownState or disabling clears it.
        /// </summary>
        private bool stickyDownState = false;
        /// <summary>
        /// Pressed flag. The button draws as pressed only when this is set together with
        /// isMouseOver or stickyDownState, so dragging the pointer off a held button shows it
        /// unpressed.
        /// </summary>
        private bool isButtonDown = false;
        private bool isMouseOver = false;
        private bool flat = false;
        private Color colorDownHilite;
        private Color colorOverHilite = Color.Silver;
        private Color colorAll;
        private Color colorDisabled;
        private Color colorDown;
        private Color colorOver;
        private Color colorUp;
        private GlyphAlignment glyphAlign = GlyphAlignment.TextLeft;
        /// <summary>
        /// Margin from the left or right edge, used only by the FlushLeft and FlushRight
        /// alignments.
        /// </summary>
        private int inset = 6;
        /// <summary>
        /// Number of one-pixel rings in the fallback frames drawn when no skin is set; negative
        /// values draw no rings.
        /// </summary>
        private int bevelSize = 2;
        /// <summary>
        /// Pixels between glyph and text in every alignment except Center.
        /// </summary>
        private int glyphTextGap = 6;
        private DialogResult dialogResult;

        public SkinButton()
        {
            colorDownHilite = Color.White;
            colorAll = Color.Gray;
            colorUp = Color.Gray;
            colorDown = Color.LightGray;
            colorOver = Color.LightGray;
            colorDisabled = Color.Gray;

            // SupportsTransparentBackColor must be set before BackColor is made Transparent below,
            // because Control rejects a transparent back colour otherwise. ResizeRedraw is needed
            // because every position is computed from Width and Height.
            SetStyle(ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.Selectable |
                ControlStyles.SupportsTransparentBackColor |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);

            ForeColor = Color.FromArgb(40, 40, 40);
            BackColor = Color.Transparent;

            // If the "DefaultButton" resource is missing, skin and skinId both stay null and the
            // fallback drawing is used.
            SkinId = "DefaultButton";
        }

        /// <summary>
        /// Returns the left coordinate that centres an item of width picw between x1 and x2, using
        /// integer division. For example, x1 0, x2 100 and picw 62 give 19. calcGlyphY uses the
        /// same formula vertically.
        /// </summary>
        private int calcCenterPlacement(int x1, int x2, int picw)
        {
            return x1 + (x2 - x1 - picw) / 2;
        }

        /// <summary>
        /// A missing glyph counts as zero width and height, so the layout maths needs no null
        /// checks.
        /// </summary>
        private int calcGlyphWidth()
        {
            if (glyph == null) { return 0; }
            return glyph.Width;
        }

        private int calcGlyphHeight()
        {
            if (glyph == null) { return 0; };
            return glyph.Height;
        }

        /// <summary>
        /// Computes the left edge of the text for the current GlyphAlign. Take Width 100, text 40,
        /// glyph 16, gap 6 and inset 6. TextLeft centres the 62-pixel group at 19 and puts the text
        /// at 41, after the glyph. TextRight puts the text at 19 with the glyph after it. FlushLeft
        /// gives 6+16+6 = 28. FlushRight gives 100-6-16-6-40-1 = 31, which ends 6 pixels before the
        /// glyph at 77. Center centres the text alone at 30.
        /// </summary>
        private int calcTextX(int text_width, int glyph_width)
        {
            switch (glyphAlign)
            {
                case GlyphAlignment.FlushLeft:
                    return inset + glyph_width + glyphTextGap;
                case GlyphAlignment.TextLeft:
                    // Without a glyph the gap is dropped as well, so the text alone is centred
                    // rather than shifted right by glyphTextGap.
                    if (glyph_width <= 0)
                    {
                        return calcCenterPlacement(0, Width, text_width);
                    }
                    else
                    {
                        return calcCenterPlacement(0, Width, text_width + glyph_width + glyphTextGap) + glyph_width + glyphTextGap;
                    }
                case GlyphAlignment.FlushRight:
                    return Width - inset - glyph_width - glyphTextGap - text_width - 1;
                case GlyphAlignment.TextRight:
                    return calcCenterPlacement(0, Width, text_width + glyph_width + glyphTextGap);
                case GlyphAlignment.Center:
                    return calcCenterPlacement(0, Width, text_width);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Mirrors calcTextX for the glyph. With the same numbers, TextLeft gives 19, TextRight
        /// 19+40+6 = 65, FlushLeft 6 and FlushRight 100-6-16-1 = 77. Center centres glyph and text
        /// independently, so they overlap: the glyph is at 42 and the text at 30.
        /// </summary>
        private int calcGlyphX(int text_width, int glyph_width)
        {
            switch (glyphAlign)
            {
                case GlyphAlignment.FlushLeft:
                    return inset;
                case GlyphAlignment.TextLeft:
                    return calcCenterPlacement(0, Width, ((glyph_width == 0) ? (text_width) : (text_width + glyph_width + glyphTextGap)));
                case GlyphAlignment.FlushRight:
                    return Width - inset - glyph_width - 1;
                case GlyphAlignment.TextRight:
                    return calcCenterPlacement(0, Width, text_width + glyph_width + glyphTextGap) + text_width + glyphTextGap;
                case GlyphAlignment.Center:
                    return calcCenterPlacement(0, Width, glyph_width);
                default:
                    return 0;
            }
        }

        private int calcGlyphY(int glyph_height)
        {
            return calcCenterPlacement(0, Height, glyph_height);
        }

        /// <summary>
        /// Disabled buttons return before the base handler, so no MouseDown event is raised for
        /// them. Otherwise only tab-stop buttons take focus. Refresh draws the pressed state
        /// immediately, then the mouse is captured so the release is delivered here even if the
        /// pointer has left the control.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (!Enabled)
            {
                return;
            }

            base.OnMouseDown(e);
            if (TabStop)
            {
                Focus();
            }
            isButtonDown = true;

            Refresh();

            Capture = true;
        }

        // Tell the base class to never show focus cues.
        protected override bool ShowFocusCues
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// With capture held, the release may arrive from outside the control, and hitTest then
        /// sets isMouseOver false. The pressed flag clears unless the button is sticky. Capture is
        /// released only if this control recorded a press.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!Enabled)
            {
                return;
            }

            base.OnMouseUp(e);

            bool is_in = hitTest(e.X, e.Y);
            if (isButtonDown == true)
            {
                if (!stickyDownState)
                {
                    isButtonDown = false;
                }
                isMouseOver = is_in;
                Refresh();
                Capture = false;
            }
        }

        /// <summary>
        /// Highlights the button while a drag that allows some effect hovers over it.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);

            if (drgevent.AllowedEffect != DragDropEffects.None)
            {
                isMouseOver = true;
                Refresh();
            }
        }

        /// <summary>
        /// Clears the drag highlight. Invalidate defers the repaint, whereas the mouse handlers
        /// repaint at once with Refresh.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            isMouseOver = false;
            Invalidate();
        }

        /// <summary>
        /// Recomputes isMouseOver on every move. While the mouse is captured this means that moving
        /// off a held button redraws it unpressed and moving back redraws it pressed.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!Enabled)
            {
                return;
            }

            base.OnMouseMove(e);
            bool is_in = hitTest(e.X, e.Y);
            isMouseOver = is_in;
            Refresh();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            if (!Enabled)
            {
                return;
            }

            base.OnMouseEnter(e);
            isMouseOver = true;
            Refresh();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (!Enabled)
            {
                return;
            }

            base.OnMouseLeave(e);
            isMouseOver = false;
            Refresh();
        }

        /// <summary>
        /// The left and top edges count as inside; x equal to Width or y equal to Height counts as
        /// outside.
        /// </summary>
        private bool hitTest(int x, int y)
        {
            if (x >= 0 && x < Width && y >= 0 && y < Height)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enter or Space draws the pressed look only on the first KeyDown; the isButtonDown check
        /// keeps key auto-repeat from repainting again. isMouseOver is set too because, outside
        /// sticky mode, the pressed look needs both flags.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs args)
        {
            base.OnKeyDown(args);

            if (!Focused || !Enabled)
            {
                return;
            }

            if (args.KeyCode == Keys.Enter || args.KeyCode == Keys.Space)
            {
                if (!isButtonDown)
                {
                    isButtonDown = true;
                    isMouseOver = true;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Releasing Enter or Space raises Click through InvokeOnClick only while isButtonDown is
        /// set, whether by a key press, a mouse press or sticky mode. isMouseOver is cleared
        /// afterwards because no pointer hover is involved.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs args)
        {
            base.OnKeyUp(args);

            if (!Focused || !Enabled)
            {
                return;
            }

            if (args.KeyCode == Keys.Enter || args.KeyCode == Keys.Space)
            {
                if (isButtonDown)
                {
                    if (!stickyDownState)
                    {
                        isButtonDown = false;
                    }
                    isMouseOver = false;
                    Refresh();
                    InvokeOnClick(this, args);
                }
            }
        }

        /// <summary>
        /// Repainting on focus changes lets paintBackingTo switch between the focus and normal
        /// backgrounds.
        /// </summary>
        protected override void OnGotFocus(EventArgs args)
        {
            base.OnGotFocus(args);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs args)
        {
            base.OnLostFocus(args);
            Invalidate();
        }

        public ButtonSkin Skin
        {
            get
            {
                return skin;
            }

            // A non-null skin sets skinId to "DefaultButton" whatever skin it is; null leaves
            // skinId as it was. Both cases repaint.
            set
            {
                skin = value;
                if (value != null)
                {
                    skinId = "DefaultButton";
                }
                Invalidate();
            }
        }

        public Color ColorDownHilite
        {
            get
            {
                return colorDownHilite;
            }

            set
            {
                this.colorDownHilite = value;
                Invalidate();
            }
        }

        public Color ColorOverHilite
        {
            get
            {
                return colorOverHilite;
            }

            set
            {
                this.colorOverHilite = value;
                Invalidate();
            }
        }

        public Color ColorDisabled
        {
            get
            {
                return colorDisabled;
            }

            set
            {
                colorDisabled = value;
                Invalidate();
            }
        }

        public Color ColorDown
        {
            get
            {
                return colorDown;
            }

            set
            {
                this.colorDown = value;
                Invalidate();
            }
        }

        public Color ColorOver
        {
            get
            {
                return colorOver;
            }

            set
            {
                this.colorOver = value;
                Invalidate();
            }
        }

        public Color ColorUp
        {
            get
            {
                return colorUp;
            }

            set
            {
                this.colorUp = value;
                Invalidate();
            }
        }

        public bool Flat
        {
            get
            {
                return flat;
            }

            set
            {
                flat = value;
                Invalidate();
            }
        }

        public Color ColorAll
        {
            get
            {
                return colorAll;
            }

            // Overwrites all four state colours at once. Setting an individual colour afterwards
            // changes only that one.
            set
            {
                this.colorAll = value;
                colorUp = value;
                colorDown = value;
                colorOver = value;
                colorDisabled = value;
                Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Image GlyphImage
        {
            get
            {
                if (glyph == null) { return null; }
                return glyph.UpImage;
            }

            // Creates a ButtonGlyph on first use and sets only its UpImage; this setter leaves the
            // other state images as they are.
            set
            {
                if (glyph == null)
                {
                    glyph = new ButtonGlyph();
                }
                glyph.UpImage = value;
                Invalidate();

            }
        }

        public ButtonGlyph Glyph
        {
            get
            {
                return glyph;
            }

            set
            {
                this.glyph = value;
                Invalidate();
            }

        }
        
        public GlyphAlignment GlyphAlign
        {
            get
            {
                return glyphAlign;
            }

            set
            {
                glyphAlign = value;
                Invalidate();
            }
        }

        public int BevelSize
        {
            get
            {
                return bevelSize;
            }

            set
            {
                bevelSize = value;
                Invalidate();
            }
        }

        public int Inset
        {
            get
            {
                return inset;
            }

            set
            {
                this.inset = value;
                Invalidate();
            }
        }

        public int GlyphTextGap
        {
            get
            {
                return glyphTextGap;
            }

            set
            {
                glyphTextGap = value;
                Invalidate();
            }
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }

            // Refresh repaints immediately because the text width feeds every layout computation.
            set
            {
                base.Text = value;
                Refresh();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AutoSizeNowToSkin
        {
            get
            {
                return false;
            }

            // Acts as a one-shot command. The getter always returns false, and assigning any
            // value, true or false, resizes the control to the skin's size; without a skin it does
            // nothing.
            set
            {
                if (skin != null)
                {
                    Size = skin.Size;
                }
            }
        }

        public bool StickyDownState
        {
            get
            {
                return stickyDownState;
            }

            set
            {
                stickyDownState = value;
            }
        }

        /// <summary>
        /// Has effect only in sticky mode; otherwise the call does nothing.
        /// </summary>
        public void SetDownState(bool value)
        {
            if (stickyDownState)
            {
                isButtonDown = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // The text width is measured once and truncated to int, and the same width drives both
            // the glyph and text positions. Background, glyph and text are drawn in that order, so
            // each layer covers the previous one.
            paintBackingTo(pe.Graphics, 0, 0);

            int glyph_width = calcGlyphWidth();
            int glyph_height = calcGlyphHeight();
            SizeF size = pe.Graphics.MeasureString(Text, Font);
            int text_width = (int)size.Width;

            int glyph_x = calcGlyphX(text_width, glyph_width);
            int glyph_y = calcGlyphY(glyph_height);
            int text_x = calcTextX(text_width, glyph_width);

            paintGlyphTo(pe.Graphics, glyph_x, glyph_y);

            paintTextTo(pe.Graphics, ClientRectangle, text_x);
        }

        /// <summary>
        /// Paints the background for a focused button that is not pressed or highlighted. A skin
        /// without a focus image gets its up image plus a 5-pixel orange outline at alpha 50, inset
        /// 3 pixels. Without a skin, colorDisabled is filled and a raised frame is drawn.
        /// </summary>
        private void paintFocusBG(Graphics g, int x, int y, int w, int h)
        {
            if (skin != null)
            {
                if (skin.FocusImage != null)
                {
                    skin.PaintFocusTo(g, x, y, w, h);
                } else
                {
                    skin.PaintUpTo(g, x, y, w, h);
                    Pen pen = new Pen(Color.FromArgb(50, Color.Orange), 5);
                    
                    int addon = 0;
                    if ((isButtonDown && isMouseOver) || (isButtonDown && stickyDownState))
                    {
                        addon = 1;
                    }
                    g.DrawRectangle(pen, x + 3 + addon, y + 3 + addon, Width - 6, Height - 6);
                }
            }
            else
            {
                g.FillRectangle(new SolidBrush(colorDisabled), x, y, w, h);
                if (!flat || Focused)
                {
                    paintButtonFrameUp(g, x, y, w, h);
                }
            }
        }

        /// <summary>
        /// Without a skin, a disabled button is filled with colorDisabled and gets a raised frame
        /// unless Flat is set and the control lacks focus.
        /// </summary>
        private void paintDisabledBG(Graphics g, int x, int y, int w, int h)
        {
            if (skin != null)
            {
                skin.PaintDisabledTo(g, x, y, w, h);
            }
            else
            {
                g.FillRectangle(new SolidBrush(colorDisabled), x, y, w, h);
                if (!flat || Focused)
                {
                    paintButtonFrameUp(g, x, y, w, h);
                }
            }
        }

        /// <summary>
        /// A skin without a down image reuses its up image and marks the press with a one-pixel
        /// colorDownHilite rectangle inset 5 pixels. Without a skin, ControlUtils draws the face
        /// and border, passing true where paintUpBG passes false.
        /// </summary>
        private void paintDownBG(Graphics g, int x, int y, int w, int h)
        {
            if (skin != null)
            {
                if (skin.DownImage != null)
                {
                    skin.PaintDownTo(g, x, y, w, h);
                }
                else
                {
                    skin.PaintUpTo(g, x, y, w, h);
                    g.DrawRectangle(new Pen(new SolidBrush(colorDownHilite)), x+5, y+5, w-10, h-10);
                }

            }
            else
            {
                RectangleF ctrl_rect = new RectangleF(x, y, w, h);
                ControlUtils.DrawButtonFace(g, ctrl_rect, true, true);
                ControlUtils.DrawButtonBorder(g, ctrl_rect);
            }
        }

        /// <summary>
        /// Uses the same fallback as paintDownBG, with colorOverHilite for the rectangle. Without a
        /// skin, the highlight is a colorOver fill with a sunken frame.
        /// </summary>
        private void paintOverBG(Graphics g, int x, int y, int w, int h)
        {
            if (skin != null)
            {
                if (skin.OverImage != null)
                {
                    skin.PaintOverTo(g, x, y, w, h);
                }
                else
                {
                    skin.PaintUpTo(g, x, y, w, h);
                    g.DrawRectangle(new Pen(new SolidBrush(colorOverHilite)), x + 5, y + 5, w - 10, h - 10);
                }
            }
            else
            {
                g.FillRectangle(new SolidBrush(colorOver), x, y, w, h);
                paintButtonFrameDown(g, x, y, w, h);
            }
        }

        private void paintUpBG(Graphics g, int x, int y, int w, int h)
        {
            if (skin != null)
            {
                skin.PaintUpTo(g, x, y, w, h);
            }
            else
            {
                RectangleF ctrl_rect = new RectangleF(x, y, w, h);
                ControlUtils.DrawButtonFace(g, ctrl_rect, true, false);
                ControlUtils.DrawButtonBorder(g, ctrl_rect);
            }
        }

        /// <summary>
        /// Draws a sunken bevel. Each ring i, from 0 to bevelSize-1, has light bottom and right
        /// edges and dark top and left edges, and lies one pixel further in than the one before.
        /// With bevelSize 2 on a 100x30 button, ring 0 runs along x 0..99 and y 0..29, and ring 1
        /// along x 1..98 and y 1..28.
        /// </summary>
        private void paintButtonFrameDown(Graphics g, int x, int y, int w, int h)
        {
            Pen dark = Pens.Gray;
            Pen light = Pens.White;

            int my_bevel = Math.Max(bevelSize, 0);
            for (int i = 0; i < my_bevel; i++)
            {
                g.DrawLine(light, x + i, y + h - 1 - i, x + w - 1 - i, y + h - 1 - i);
                g.DrawLine(light, x + w - 1 - i, y + h - 1 - i, x + w - 1 - i, y + i);
                g.DrawLine(dark, x + w - 1 - i, y + i, x + i, y + i);
                g.DrawLine(dark, x + i, y + i, x + i, y + h - 1 - i);
            }
        }

        /// <summary>
        /// Raised bevel, the colour-swapped twin of paintButtonFrameDown: dark bottom and right
        /// edges, light top and left edges.
        /// </summary>
        private void paintButtonFrameUp(Graphics g, int x, int y, int w, int h)
        {
            Pen dark = Pens.Gray;
            Pen light = Pens.White;

            int my_bevel = Math.Max(bevelSize, 0);
            for (int i = 0; i < my_bevel; i++)
            {
                g.DrawLine(dark, x + i, y + h - 1 - i, x + w - 1 - i, y + h - 1 - i);
                g.DrawLine(dark, x + w - 1 - i, y + h - 1 - i, x + w - 1 - i, y + i);
                g.DrawLine(light, x + w - 1 - i, y + i, x + i, y + i);
                g.DrawLine(light, x + i, y + i, x + i, y + h - 1 - i);
            }
        }

        /// <summary>
        /// Chooses one background by priority. Pressed comes first (down with the pointer over the
        /// button, or down in sticky mode), then highlighted, then focused, then normal. The
        /// disabled state overrides all of them.
        /// </summary>
        private void paintBackingTo(Graphics g, int x, int y)
        {
            // draw the backdrop
            if (Enabled)
            {
                if ((isButtonDown == true && isMouseOver == true) ||
                    (isButtonDown == true && stickyDownState == true))
                {
                    // pressed state
                    paintDownBG(g, x, y, Width, Height);
                }
                else if (isMouseOver == true || ((skin != null) && Focused && ShowFocusCues))
                {
                    // highlighted state
                    paintOverBG(g, x, y, Width, Height);
                }
                else if (Focused == true)
                {
                    paintFocusBG(g, x, y, Width, Height);
                }
                else
                {
                    // regular state - not hilighted and enabled
                    paintUpBG(g, x, y, Width, Height);
                }
            }
            else
            { // disabled state

                paintDisabledBG(g, x, y, Width, Height);
            }
        }

        /// <summary>
        /// The glyph state follows the same pressed test as the background. The pressed glyph is
        /// drawn one pixel right and down, matching the text offset in paintTextTo, so the content
        /// appears to sink.
        /// </summary>
        private void paintGlyphTo(Graphics g, int x, int y)
        {
            if (glyph == null)
            {
                return;
            }

            // draw the glyph
            if (Enabled)
            { // different glyph states for enabled....
                if ((isButtonDown == true && isMouseOver == true) ||
                    (isButtonDown == true && stickyDownState == true))
                {
                    // pressed state
                    glyph.PaintDownTo(g, x+1, y+1);
                }
                else if (isMouseOver == true)
                {
                    // highlighted state
                    glyph.PaintOverTo(g, x, y);
                }
                else
                {
                    // regular state - not hilighted and enabled
                    glyph.PaintUpTo(g, x, y);
                }
            }
            else // ...from those for disabled states
                glyph.PaintDisabledTo(g, x, y);
        }

        /// <summary>
        /// Centres the text vertically in rect and starts it x pixels from the left. Disabled text
        /// is drawn in ForeColor at alpha 100 rather than in a separate colour.
        /// </summary>
        private void paintTextTo(Graphics g, RectangleF rect, int x)
        {

            SizeF sz = g.MeasureString(Text, Font);
            Brush b = new SolidBrush(Enabled ? this.ForeColor : Color.FromArgb(100, this.ForeColor));

            if ((isButtonDown == true && isMouseOver == true) ||
                (isButtonDown == true && stickyDownState == true))
            {
                // rect is a struct copy, so offsetting it for the pressed state does not move the
                // caller's ClientRectangle.
                rect.Offset(1, 1);
            }

            RectangleF r = new RectangleF(rect.Left + x, rect.Top + (rect.Height - sz.Height) / (float)2.0, sz.Width, sz.Height);

            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            g.DrawString(Text, Font, b, r, StringFormat.GenericDefault);
        }

        [DefaultValue("DefaultButton")]
        public string SkinId
        {
            get
            {
                return skinId;
            }

            set
            {
                // new_skin starts as the current skin only to satisfy the ref argument. An unknown
                // id returns false and leaves skinId and skin unchanged, so the assignment has no
                // effect.
                ButtonSkin new_skin = skin;
                if (SkinBank.RetrieveButtonSkinById(value, ref new_skin))
                {
                    skinId = value;
                    skin = new_skin;
                    Invalidate();
                }
            }
        }

        private void OnTextChanged()
        {
            Invalidate();
        }

        private void OnFontChanged()
        {
            Invalidate();
        }

        /// <summary>
        /// Disabling clears the pressed flag even in sticky mode, so a re-enabled button starts
        /// unpressed.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs args)
        {
            base.OnEnabledChanged(args);

            if (!Enabled)
            {
                isButtonDown = false;
            }
            Invalidate();
        }

        /// <summary>
        /// Overrides of the base class hooks for design-time change notifications. A change to the
        /// component held as skin triggers a repaint, and its removal drops the reference so
        /// painting falls back to the no-skin drawing.
        /// </summary>
        internal override void OnComponentChanged(object sender, ComponentChangedEventArgs ce)
        {
            if (ce.Component == skin)
            {
                Invalidate();
            }

        }

        internal override void OnComponentRemoved(object sender, ComponentEventArgs ce)
        {
            if (ce.Component == skin)
            {
                skin = null;
                Invalidate();
            }
        }

        void IButtonControl.NotifyDefault(bool value)
        {
        }

        /// <summary>
        /// Raises Click directly without showing the pressed state.
        /// </summary>
        void IButtonControl.PerformClick()
        {
            InvokeOnClick(this, new EventArgs());
        }

        DialogResult IButtonControl.DialogResult
        {
            get
            {
                return dialogResult;
            }
            set
            {
                dialogResult = value;
            }
        }

    }

}
