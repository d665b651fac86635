/*
 * A Windows Forms button that paints itself in one of five looks (pressed, hover, focused, up or
 * disabled). It draws either through a ButtonSkin taken from SkinBank by id or, when no skin is
 * set, with its own gradient face and bevel frame. Mouse and key handlers only set isButtonDown
 * and isMouseOver and then repaint. OnPaint reads those two flags to pick the backing and the
 * glyph image, and to decide whether glyph and text shift one pixel for the pressed look. With
 * StickyDownState on, releasing the button leaves it pressed until SetDownState changes it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace R3.Avalanche.Plugin.UI
{
/// <summary>
/// Sets where the glyph sits relative to the text, as read by calcGlyphX and calcTextX. The Flush
/// values pin the glyph Inset pixels from an edge. The Text values center glyph, gap and text as
/// one group, with the glyph on the named side. Center centers glyph and text each on its own, so
/// they overlap.
/// </summary>
public enum GlyphAlignment {
    FlushLeft,
    TextLeft,
    FlushRight,
    TextRight,
    Center
}



//-----------------------------------------------------------------------
//-- SkinButton
//-----------------------------------------------------------------------

[ToolboxItem(true)]
[DesignerCategory("Code")]
public class SkinButton : AwareControl, IButtonControl
{
    private static Color CONTROL_BORDER_OUTER = Color.FromArgb(171, 193, 222);   // Smoked Glass
    private static Color CONTROL_BORDER_INNER = Color.White;                     // White

    private static Color RECESS_GRADIENT_HILITE = Color.White;                   // White
    private static Color RECESS_GRADIENT_SHADOW = Color.FromArgb(226, 226, 216); // A bit darker than white

    /// <summary>
    /// These button colours feed the skinless face gradient and the two-tone border drawn by
    /// paintUpBG and paintDownBG.
    /// </summary>
    private static Color BUTTON_BORDER_OUTER = Color.FromArgb(158, 158, 172);    // Smoky Gray (with a hint of blue)
    private static Color BUTTON_BORDER_INNER = Color.White;
                                                                  
    private static Color BUTTON_GRADIENT_HILITE = Color.White;                   // White
    private static Color BUTTON_GRADIENT_SHADOW = Color.FromArgb(205, 206, 225); // A bit lighter than the gray border
    
            
        
//====================================================================
//== Lifecycle
//====================================================================
public SkinButton()
{
    stickyDownState = false;
    isButtonDown = false;
    isMouseOver = false;
    bevelSize = 2;
    colorOverHilite = Color.Silver;
    glyphAlign = GlyphAlignment.TextLeft;
    inset = 6;
    glyphTextGap = 6;
    flat = false;
    colorDownHilite = Color.White;
    colorAll = Color.Gray;
    colorUp = Color.Gray;
    colorDown = Color.LightGray;
    colorOver = Color.LightGray;
    colorDisabled = Color.Gray;
  
	// UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer routes every pixel through a
	// buffered OnPaint, which suits the Refresh call made on each mouse move. ResizeRedraw is
	// needed because the layout depends on Width. The Transparent BackColor below is only accepted
	// when SupportsTransparentBackColor is set.
	this.SetStyle(ControlStyles.UserPaint | 
		    ControlStyles.ResizeRedraw | 
		    ControlStyles.Selectable |
		    ControlStyles.SupportsTransparentBackColor |
		    ControlStyles.AllPaintingInWmPaint |
            ControlStyles.OptimizedDoubleBuffer,
            true);
    this.ForeColor = Color.FromArgb(40,40,40);
    this.BackColor = Color.Transparent;

    // This goes through the SkinId setter and its SkinBank lookup. If the lookup fails, both skin
    // and skinId stay null and the button paints its own face.
    this.SkinId = "DefaultButton";
}
    
     
     
    
//====================================================================
//== Event-Passing
//====================================================================
    int calcCenterPlacement(int x1, int x2, int picw) {
	    // Returns the start coordinate that centers a size of picw within x1..x2, with integer
	    // division rounding toward zero. For example, 0, 100 and 30 give 0 + 70 / 2 = 35. If picw
	    // is larger than the span, the result is negative and the content overflows both sides
	    // evenly.
	    return x1 + (((x2 - x1) - picw) / 2);
    }
    
    /// <summary>
    /// With no glyph the width counts as 0, but the alignment sums below still add glyphTextGap.
    /// </summary>
    int calcGlyphWidth() {
        if ( glyph == null ) return 0; 
	    return glyph.Width; 
    }
    int calcGlyphHeight() {
        if ( glyph == null ) return 0; 
	    return glyph.Height;
    }
    /// <summary>
    /// Worked example for TextLeft with Width 100, text 40, glyph 16 and gap 6: the group is 62
    /// wide and starts at (100 - 62) / 2 = 19, so the text starts at 19 + 16 + 6 = 41. In
    /// FlushRight the text ends where the glyph's gap begins.
    /// </summary>
    int calcTextX(int text_width, int glyph_width) {
	    switch ( glyphAlign ) {
	    case GlyphAlignment.FlushLeft:
		    return (inset + glyph_width + glyphTextGap);
	    case GlyphAlignment.TextLeft:
		    return calcCenterPlacement(0, Width, text_width + glyph_width + glyphTextGap) + glyph_width + glyphTextGap;
	    case GlyphAlignment.FlushRight:
		    return (Width - inset - glyph_width - glyphTextGap - text_width - 1);
	    case GlyphAlignment.TextRight:
		    return calcCenterPlacement(0, Width, text_width + glyph_width + glyphTextGap);
	    case GlyphAlignment.Center:
		    return calcCenterPlacement(0, Width, text_width);
        default:
            return 0;
	    }

    }
    /// <summary>
    /// Mirrors calcTextX so glyph and text never cross in the Flush and Text modes. With the
    /// numbers used there, TextLeft puts the glyph at 19, and TextRight puts it at 19 + 40 + 6 =
    /// 65. The trailing -1 in FlushRight counts from Width - 1, the last pixel column.
    /// </summary>
    int calcGlyphX(int text_width, int glyph_width) {
	    switch ( glyphAlign ) {
	    case GlyphAlignment.FlushLeft:
		    return inset;
	    case GlyphAlignment.TextLeft:
            return calcCenterPlacement(0, Width, text_width + glyph_width + glyphTextGap);
	    case GlyphAlignment.FlushRight:
		    return (Width - inset - glyph_width - 1);
	    case GlyphAlignment.TextRight:
            return calcCenterPlacement(0, Width, text_width + glyph_width + glyphTextGap) + text_width + glyphTextGap;
	    case GlyphAlignment.Center:
            return calcCenterPlacement(0, Width, glyph_width);
        default:
            return 0;
	    }
    }
    /// <summary>
    /// Only the glyph is centered vertically here. paintTextTo centers the text from its own
    /// measured height.
    /// </summary>
    int calcGlyphY(int glyph_height) {
	    return calcCenterPlacement(0, Height, glyph_height);
    }
    
/// <summary>
/// Any mouse button presses the control. Refresh repaints at once, and Capture keeps mouse events
/// coming when the pointer leaves the bounds, so OnMouseMove and OnMouseUp can use hitTest.
/// </summary>
protected override void OnMouseDown(MouseEventArgs e)
{
    if ( Enabled ) {
	    base.OnMouseDown(e);
	    if ( TabStop ) Focus();
	    isButtonDown = true;
	    Refresh();
	    Capture = true;
    }
}
/// <summary>
/// Read by paintBackingTo as part of the condition that gives a focused, skinned button the hover
/// backing.
/// </summary>
protected override bool ShowFocusCues { get { return false; } }
/// <summary>
/// The release is handled only if the press began on this control. isMouseOver is taken from the
/// hit test, so releasing outside leaves the button in the plain up look.
/// </summary>
protected override void OnMouseUp(MouseEventArgs e)
{
    if ( Enabled ) {
	    base.OnMouseUp(e);
	    bool hit = hitTest(e.X, e.Y);
	    if ( isButtonDown ) {
	        if ( !stickyDownState ) isButtonDown = false;
	        isMouseOver = hit;
	        Refresh();
	        Capture = false;
	    }
    }
}
/// <summary>
/// A drag that offers any effect lights the button as if hovered, and OnDragLeave clears it. Unlike
/// the mouse handlers, these do not check Enabled.
/// </summary>
protected override void OnDragOver(DragEventArgs drgevent) {
    base.OnDragOver(drgevent);    
    if (drgevent.AllowedEffect != DragDropEffects.None) {
        isMouseOver = true;
        Refresh();
    }
}
protected override void OnDragLeave(EventArgs e)
{
    base.OnDragLeave(e);
    isMouseOver = false;
    Invalidate();
}
/// <summary>
/// Because the mouse is captured after a press, moves outside the bounds arrive here. Dragging off
/// a pressed button therefore drops the pressed look, since it needs isMouseOver, and coming back
/// restores it.
/// </summary>
protected override void OnMouseMove(MouseEventArgs e)
{
    if ( Enabled ) {
	    base.OnMouseMove(e);
	    bool hit = hitTest(e.X, e.Y);
	    isMouseOver = hit;
	    Refresh();
    }
}
protected override void OnMouseEnter(EventArgs e)
{
    if ( Enabled ) {
	    base.OnMouseEnter(e);
	    isMouseOver = true;
	    Refresh();
    }
}
protected override void OnMouseLeave(EventArgs e)
{
    if ( Enabled ) {
	    base.OnMouseLeave(e);
	    isMouseOver = false;
	    Refresh();
    }
}
/// <summary>
/// Works in client coordinates, with the right and bottom edges excluded.
/// </summary>
bool hitTest(int x, int y) {
    return (x >= 0 && x < Width && y >= 0 && y < Height);
}
/// <summary>
/// Return and Space press the button. The isButtonDown check makes key auto-repeat repaint only
/// once.
/// </summary>
protected override void OnKeyDown(KeyEventArgs args) {
    base.OnKeyDown(args);
    if ( !Focused || !Enabled )
	    return;
    if ( (args.KeyCode == Keys.Return) || (args.KeyCode == Keys.Space) ) {
	    if ( !isButtonDown ) {
	        isButtonDown = true;
	        isMouseOver = true;
	        Refresh();
	    }
    }
}
/// <summary>
/// Click is raised only when a matching key-down pressed the button first, so a stray key-up does
/// nothing. isMouseOver is cleared even if the pointer is over the button, and the next mouse move
/// sets it again.
/// </summary>
protected override void OnKeyUp(KeyEventArgs args) {
    base.OnKeyUp(args);
    if ( !Focused || !Enabled ) 
	    return;
    if ( (args.KeyCode == Keys.Return) || (args.KeyCode == Keys.Space) ) {
	    if ( isButtonDown ) {
	        if ( !stickyDownState ) isButtonDown = false;
	        isMouseOver = false;
	        Refresh();
            InvokeOnClick(this, args);
	    }
    }
}
/// <summary>
/// Focus changes the backing chosen by paintBackingTo, so both focus events repaint.
/// </summary>
protected override void OnGotFocus(EventArgs args) {
    base.OnGotFocus(args);
    Invalidate();
}
protected override void OnLostFocus(EventArgs args) {
    base.OnLostFocus(args);
    Invalidate();
}
    
    
    
//====================================================================
//== Configuration
//====================================================================
bool stickyDownState;
/// <summary>
/// This is the shared state the handlers write and the paint methods read. The pressed look needs
/// isButtonDown together with either isMouseOver or stickyDownState.
/// </summary>
bool isButtonDown, isMouseOver;
bool flat;
ButtonSkin skin;
Color colorDownHilite, colorOverHilite;
Color colorAll, colorDisabled, colorDown, colorOver, colorUp;
ButtonGlyph glyph;
GlyphAlignment glyphAlign;
int bevelSize, inset, glyphTextGap;
string skinId;


/// <summary>
/// Assigning any non-null skin resets skinId to "DefaultButton", whatever skin it is. Assigning
/// null leaves skinId unchanged.
/// </summary>
public ButtonSkin Skin {
    get { return skin; }
    set { 
	    skin = value;
	    if ( value != null ) skinId = "DefaultButton";
	    Invalidate();
    }
}

public Color ColorDownHilite {
    get { return colorDownHilite; }
    set { colorDownHilite = value; Invalidate(); }
}

public Color ColorOverHilite {
    get { return colorOverHilite; }
    set { colorOverHilite = value; Invalidate(); }
}

public Color ColorDisabled {
    get { return colorDisabled; }
    set { colorDisabled = value; Invalidate(); }
}

public Color ColorDown {
    get { return colorDown; }
    set { colorDown = value; Invalidate(); }
}

public Color ColorOver {
    get { return colorOver; }
    set { colorOver = value; Invalidate(); }
}

public Color ColorUp {
    get { return colorUp; }
    set { colorUp = value; Invalidate(); }
}

public bool Flat {
    get { return flat; }
    set { flat = value; Invalidate(); }
}

/// <summary>
/// Overwrites all four per-state colours at once. Setting a single state colour afterwards changes
/// only that one.
/// </summary>
public Color ColorAll {
    get { return colorAll; }
    set {
	    colorAll = value;
	    colorUp = value;
	    colorDown = value;
	    colorOver = value;
	    colorDisabled = value;
	    Invalidate();
    }
}

/// <summary>
/// Creates a ButtonGlyph on first set and stores the image as its up image. The property is kept
/// out of designer serialization, and the image is reached through Glyph.
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
public Image GlyphImage {
    get { return (glyph == null ? null : glyph.UpImage); }
    set {
        if ( glyph == null ) glyph = new ButtonGlyph();
	    glyph.UpImage = value;
	    Invalidate();
    }
}

public ButtonGlyph Glyph {
    get { return glyph; }
    set {
	    glyph = value;
	    Invalidate();
    }
}

public GlyphAlignment GlyphAlign {
    get { return glyphAlign; }
    set {
	    glyphAlign = value;
	    Invalidate();
    }
}

public int BevelSize {
    get { return bevelSize; }
    set {
	    bevelSize = value;
	    Invalidate();
    }
}

public int Inset {
    get { return inset; }
    set {
	    inset = value;
	    Invalidate();
    }
}

public int GlyphTextGap {
    get { return glyphTextGap; }
    set {
	    glyphTextGap = value;
	    Invalidate();
    }
}

/// <summary>
/// Repaints right away, because the glyph and text positions depend on the measured text width.
/// </summary>
public override string Text {
    get { return base.Text; }
    set {
	    base.Text = value;
	    Refresh();
    }
}

/// <summary>
/// Works as a command rather than a value: reading always gives false, and setting any value
/// resizes the button to the skin's size when a skin is present.
/// </summary>
[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
public bool AutoSizeNowToSkin {
    get { return false; }
    set { if ( skin != null ) this.Size = skin.Size; }
}

public bool StickyDownState {
    get { return stickyDownState; }
    set { stickyDownState = value; }
}
/// <summary>
/// Has no effect unless StickyDownState is true. It lets code press or release a sticky button.
/// </summary>
public void SetDownState(bool value)
{
    if ( stickyDownState ) {
        isButtonDown = value;
        Invalidate();
    }
}



//====================================================================
//== Painting
//====================================================================
protected override void OnPaint(PaintEventArgs pe)
{
    // The backing is painted first, then the glyph, then the text on top. The text width is
    // measured once and truncated, then passed to every layout calculation so glyph and text
    // agree.
    int imgX, imgY, txtX, gw, gh, text_width;

    paintBackingTo(pe.Graphics, 0, 0);

    gw = calcGlyphWidth();
    gh = calcGlyphHeight();
    text_width = (int)pe.Graphics.MeasureString(Text, Font).Width;

    imgX = calcGlyphX(text_width, gw);
    imgY = calcGlyphY(gh);
    txtX = calcTextX(text_width, gw);
    paintGlyphTo(pe.Graphics, imgX, imgY);
    paintTextTo(pe.Graphics, ClientRectangle, txtX);
}



//--------------------------------------------------------------------------
//-- When the backing depends on the state of the button
//--------------------------------------------------------------------------
private void paintFocusBG(Graphics g, int x, int y, int w, int h) 
{
    // With a skin that has no focus image, the up image is drawn and overlaid with a
    // half-transparent orange outline, 5 pixels wide and inset 3. Without a skin, the face is
    // filled with ColorDisabled and given a raised bevel.
    if ( skin != null ) {
        if ( skin.FocusImage != null ) {
            skin.PaintFocusTo(g, x, y, w, h);
        } else {
            skin.PaintUpTo(g, x, y, w, h);
            Pen p = new Pen(Color.FromArgb(50, Color.Orange), 5.0F);
            int dif = (isButtonDown && isMouseOver) || (isButtonDown && stickyDownState) ? 1 : 0;
            g.DrawRectangle(p, x + 3 + dif, y + 3 + dif, Width - 6, Height - 6);
        }
    } else {
	    g.FillRectangle(new SolidBrush(colorDisabled), x, y, w, h);
	    if ( !flat || this.Focused )
		    paintButtonFrameUp(g, x, y, w, h);
    }
}
private void paintDisabledBG(Graphics g, int x, int y, int w, int h) 
{
    if ( skin != null ) {
	    skin.PaintDisabledTo(g, x, y, w, h);
    } else {
	    g.FillRectangle(new SolidBrush(colorDisabled), x, y, w, h);
	    if ( !flat || Focused )
		    paintButtonFrameUp(g, x, y, w, h);
    }
}
private void paintDownBG(Graphics g, int x, int y, int w, int h) 
{
    // A skin with no down image gets its up image plus a one-pixel ColorDownHilite rectangle inset
    // 5 pixels. The skinless path reverses the gradient direction, which is 270 here and 90 in
    // paintUpBG.
    if ( skin != null ) {
	    if ( skin.DownImage != null ) {
	        skin.PaintDownTo(g, x, y, w, h);
	    } else {
	        skin.PaintUpTo(g, x, y, w, h);
	        g.DrawRectangle(new Pen(new SolidBrush(colorDownHilite)), x+5, y+5, w-10, h-10);
	    }
    } else {
        RectangleF ButtonBounds = new RectangleF(x, y, w, h);
        drawButtonFace(g, ButtonBounds, true, true);
        drawButtonBorder(g, ButtonBounds);
    }
}
static public void drawButtonBorder(Graphics g, RectangleF r) 
{
    drawRoundedBorder(g, r, BUTTON_BORDER_INNER, BUTTON_BORDER_OUTER);
}

/// <summary>
/// The outer lines stop one pixel short of each corner so the corners look rounded. The inner lines
/// run one pixel inside them. PixelOffsetMode None keeps the lines on whole pixel positions.
/// </summary>
static private void drawRoundedBorder(Graphics g, RectangleF r, Color inner_color, Color outer_color) {
   	g.PixelOffsetMode = PixelOffsetMode.None;
	Pen outer_pen = new Pen(outer_color);
	Pen inner_pen = new Pen(inner_color);

	g.DrawLine(outer_pen, r.Left+1, r.Top, r.Right-1, r.Top);
	g.DrawLine(outer_pen, r.Left+1, r.Bottom, r.Right-1, r.Bottom);
	g.DrawLine(outer_pen, r.Left, r.Top+1, r.Left, r.Bottom-1);
	g.DrawLine(outer_pen, r.Right, r.Top+1, r.Right, r.Bottom-1);

	g.DrawLine(inner_pen, r.Left+1, r.Top+1, r.Right-1, r.Top+1);
	g.DrawLine(inner_pen, r.Left+1, r.Bottom-1, r.Right-1, r.Bottom-1);
	g.DrawLine(inner_pen, r.Left+1, r.Top+1, r.Left+1, r.Bottom-1);
	g.DrawLine(inner_pen, r.Right-1, r.Top+1, r.Right-1, r.Bottom-1);
}

static private void drawButtonFace(Graphics g, RectangleF r, bool isControlHorizontal, bool isButtonDown) 
{
	// An empty rectangle would make LinearGradientBrush throw, so nothing is drawn.
	if ( r.Height == 0 || r.Width == 0 )
		return;
		
	g.PixelOffsetMode = PixelOffsetMode.None;

	if (isControlHorizontal) {
		float angle = (isButtonDown? 270 : 90);
		LinearGradientBrush recessBrush = new LinearGradientBrush(r, BUTTON_GRADIENT_HILITE, BUTTON_GRADIENT_SHADOW, angle);
		g.FillRectangle(recessBrush, r);
	} else {
		float angle = (isButtonDown? 180 : 0);
		LinearGradientBrush recessBrush = new LinearGradientBrush(r, BUTTON_GRADIENT_HILITE, BUTTON_GRADIENT_SHADOW, angle);
		g.FillRectangle(recessBrush, r);
	}
}

private void paintOverBG(Graphics g, int x, int y, int w, int h) 
{
    // A skin with no over image gets its up image plus a ColorOverHilite rectangle inset 5 pixels.
    // Without a skin, the face is filled with ColorOver and given a sunken bevel.
    if ( skin != null ) {
        if ( skin.OverImage != null ) {
            skin.PaintOverTo(g, x, y, w, h);
        } else {
            skin.PaintUpTo(g, x, y, w, h);
            g.DrawRectangle(new Pen(new SolidBrush(colorOverHilite)), x+5, y+5, w-10, h-10);
        }
    } else {
        g.FillRectangle(new SolidBrush(colorOver), x, y, w, h);
        paintButtonFrameDown(g, x, y, w, h);
    }
}
private void paintUpBG(Graphics g, int x, int y, int w, int h) 
{
    if ( skin != null ) {
	    skin.PaintUpTo(g, x, y, w, h);
    } else {
        RectangleF ButtonBounds = new RectangleF(x, y, w, h);
        drawButtonFace(g, ButtonBounds, true, false);
        drawButtonBorder(g, ButtonBounds);
    }
}

private void paintButtonFrameDown(Graphics g, int x, int y, int w, int h) 
{
    Pen LightPen = Pens.Gray;
    Pen DarkPen = Pens.White;
    
    // Draws bevelSize nested one-pixel rings, with ring i set i pixels in. Gray on the top and
    // left with white on the bottom and right gives a sunken look, and paintButtonFrameUp swaps
    // the two. For example, a bevelSize of 2 draws rings at offsets 0 and 1, and a negative value
    // draws none.
    int max = Math.Max(bevelSize, 0);
    for (int i = 0; i < max; i++) {
	    g.DrawLine(DarkPen,  x + i,         y  + h - (1 + i), x + w - (1 + i), y + h - (1 + i));
	    g.DrawLine(DarkPen,  x + w - (1 + i), y + h - (1 + i), x + w - (1 + i), y + i    );
	    g.DrawLine(LightPen, x + w - (1 + i), y + i,         x + i,         y + i    );
	    g.DrawLine(LightPen, x + i,         y + i,         x + i,         y + h - (1 + i));
    }
}
private void paintButtonFrameUp(Graphics g, int x, int y, int w, int h)
{
    Pen LightPen = Pens.Gray;
    Pen DarkPen = Pens.White;

    int max = Math.Max(bevelSize, 0);
    for (int i = 0; i < max; i++ ) {
	    g.DrawLine(LightPen, x + i,         y  + h - (1 + i), x + w - (1 + i), y + h - (1 + i));
	    g.DrawLine(LightPen, x + w - (1 + i), y + h - (1 + i), x + w - (1 + i), y + i    );
	    g.DrawLine(DarkPen,  x + w - (1 + i), y + i,         x + i,         y + i    );
	    g.DrawLine(DarkPen,  x + i,         y + i,         x + i,         y + h - (1 + i));
    }
}
/// <summary>
/// Checks run in priority order: disabled, then pressed, then hover, then focused, then up. Each
/// branch returns early, so only one backing is painted.
/// </summary>
private void paintBackingTo(Graphics g, int x, int y)
{
    if ( Enabled ) {
	    if ( (isButtonDown && isMouseOver) || (isButtonDown && stickyDownState) ) {
	        paintDownBG(g, x, y, Width, Height);
            return;
        } else if ( isMouseOver || (skin != null && this.Focused && ShowFocusCues) ) {
	        paintOverBG(g, x, y, Width, Height);
            return;
	    } else if ( Focused ) {
	        paintFocusBG(g, x, y, Width, Height);
            return;
	    }
	    paintUpBG(g, x, y, Width, Height);
    } else {
	    paintDisabledBG(g, x, y, Width, Height);
    }
}
    
//--------------------------------------------------------------------------
//-- When the glyph depends on the button's state
//--------------------------------------------------------------------------
private void paintGlyphTo(Graphics g, int x, int y)
{
    if ( glyph == null ) return;
    
    if ( Enabled ) {
	    // The pressed glyph is drawn one pixel right and down, matching the text offset in
	    // paintTextTo.
	    if ( (isButtonDown && isMouseOver) || (isButtonDown && stickyDownState) ) {
	        glyph.PaintDownTo(g, x+1, y+1);
        } else if ( isMouseOver ) {
	        glyph.PaintOverTo(g, x, y);
	    } else {
	        glyph.PaintUpTo(g, x, y);
	    }
    } else {
	    glyph.PaintDisabledTo(g, x, y);
    }
}
    
//--------------------------------------------------------------------------
//-- When the text depends on the button's state
//--------------------------------------------------------------------------
private void paintTextTo(Graphics g, RectangleF rect, int x)
{
    SizeF	text_size = g.MeasureString(Text, Font);
    Brush 	brush = new SolidBrush(Enabled ? ForeColor : Color.FromArgb(100, ForeColor));
    
    // rect is a struct copy, so this offset does not affect the caller.
    if ( (isButtonDown && isMouseOver) || (isButtonDown && stickyDownState) )
	    rect.Offset(1, 1);
	    
	    
    // Centers the text vertically. With a client height of 30 and a text height of 15, Y = (30 + 0
    // - 15) / 2 = 7.5, or 8.5 after the pressed offset. Disabled text uses ForeColor at alpha 100.
    rect.Y = (rect.Bottom + rect.Top - text_size.Height) / 2.0F;
    rect.Height = text_size.Height;
    rect.X = rect.Left + x;
    
    g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
    
    g.DrawString(Text, Font, brush, rect, StringFormat.GenericDefault);
}

[DefaultValue("DefaultButton")]
public string SkinId
{
    get { return skinId; }
    set {
        ButtonSkin skin = this.skin;
        // The current skin is passed by ref, and skinId and skin change only when SkinBank reports
        // success. An unknown id leaves both as they were.
        if (SkinBank.RetrieveButtonSkinById(value, ref skin))
        {
            skinId = value;
            this.skin = skin;
            Invalidate();
        }
    }
}

private void OnTextChanged() {
    Invalidate();
}
private void OnFontChanged() {
    Invalidate();
}
protected override void OnEnabledChanged(EventArgs args) {
    base.OnEnabledChanged(args);
    // Clearing the pressed state on disable stops a re-enabled button from showing as pressed.
    // isMouseOver is not cleared.
    if ( !Enabled ) isButtonDown = false;
    Invalidate();
}
internal override void OnComponentChanged(object sender, ComponentChangedEventArgs ce) {
    // Design-time notification: editing the assigned skin component repaints the button, and
    // removing it drops the skin while skinId is kept.
    if ( ce.Component == skin ) 
	    Invalidate();
}
internal override void OnComponentRemoved(object sender, ComponentEventArgs ce) {
    if ( ce.Component == skin ) {
	    skin = null;
	    Invalidate();
    }
}

//====================================================================
//== Control.IButtonControl
//====================================================================
void IButtonControl.NotifyDefault(bool value) { }
/// <summary>
/// Raises Click directly without showing the pressed look.
/// </summary>
void IButtonControl.PerformClick() { InvokeOnClick(this, new EventArgs()); }
private DialogResult dialogResult;
DialogResult IButtonControl.DialogResult { get { return dialogResult; } set { dialogResult = value; } }
}
}
