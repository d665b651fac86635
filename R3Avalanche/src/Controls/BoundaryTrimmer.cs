using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// A graphical single-selection zoom-control for navigating forward and backward
	/// within a timeline-based document, such as an MP3 player or a video editor.
	/// This control provides two user-draggable sliders for setting the beginning and ending
	/// of a time duration, and one user-draggable slider with alternate images for showing
	/// the current playback time.  The user can also click on the control to move any
	/// of the sliders to the point of the click, except in the cases where the user has disabled
	/// movement of certain sliders.
	/// </summary>
	[System.ComponentModel.DesignerCategory("code")]
	public class BoundaryTrimmer : System.Windows.Forms.Control
	{
		#region Constructors (1) 

  /// <summary>
  /// The draggability defaults set here match their DefaultValue attributes. The play marker still
  /// starts hidden, because playPositionVisible defaults to false.
  /// </summary>
  public BoundaryTrimmer()
  {
   // This call is required by the Windows.Forms Designer.
   InitializeComponent();

   // Set the property styles for this control.
   SetStyle(ControlStyles.UserPaint
    | ControlStyles.ResizeRedraw
    | ControlStyles.SupportsTransparentBackColor
    | ControlStyles.AllPaintingInWmPaint
    | ControlStyles.OptimizedDoubleBuffer, true);

   // Set up the default properties.
   StartDraggingEnabled = true;
   EndDraggingEnabled = true;
   PlayMarkerDraggingEnabled = true;

    }

		#endregion Constructors 

		#region Events (3)

  // Event: StartValueChanged
  public event EventHandler StartValueChanged;

  // Event: EndValueChanged
  public event EventHandler EndValueChanged;

  // Event: CurrentValueChanged
  public event EventHandler CurrentValueChanged;    
 
 		#endregion Events

		#region Enumerations (3) 

		/// <summary>
		/// For InsideBounds, the start button extends right from its value and the end button
		/// extends left from its value, so both sit inside the selection. OutsideBounds mirrors
		/// this. Centered straddles the value.
		/// </summary>
		public enum SliderAlignmentH
		{
			InsideBounds,
			OutsideBounds,
			Centered
		}

		/// <summary>
		/// Also used for the text band; the offsets come from getVertOffsetFromTop.
		/// </summary>
		public enum SliderAlignmentV
		{
			FlushTop,
			FlushBottom,
			Centered
		}

		public enum SliderId
		{
			None,
			Start,
			End,
			PlayMarker
		}

		#endregion Enumerations 

		#region Properties (30) 

  /// <summary>
  /// If set to <c>true</c>, <see cref="EndValue"/> can be dragged by the user.
  /// </summary>
  [DefaultValue(true)]
  public bool EndDraggingEnabled { get; set; }

  /// <summary>
  /// The height of the text band, aligned vertically according to <see cref="TextVAlignment"/>.
  /// </summary>
  public int TextMarginHeight
  {
   get
   {
    return textMarginHeight;
   }
   set
   {
    textMarginHeight = value;
    Invalidate();
   }
  }

  /// <summary>
  /// Color used to draw a drop-shadow beneath overlay text.  If Color.Empty, no shadow.
  /// </summary>
  public Color TextShadowColor
  {
   get
   {
    return textShadowColor;
   }
   set
   {
    textShadowColor = value;
    Invalidate();
   }
  }

  /// <summary>
  /// If set to <c>true</c>, <see cref="StartValue"/> can be dragged by the user.
  /// </summary>
  [DefaultValue(true)]
  public bool StartDraggingEnabled { get; set; }

  /// <summary>
  /// If set to <c>true</c>, <see cref="PlayPosition"/> can be dragged by the user.
  /// </summary>
  [DefaultValue(true)]
  public bool PlayMarkerDraggingEnabled { get; set; }

  /// <summary>
  /// Determines the horizontal alignment behavior of the boundary sliders relative to the overall bounds of the control.  Can extend on one side, on
  /// both sides, or be aligned within the bounds of the control.
  /// </summary>
  public SliderAlignmentH BoundarySlidersHAlignment
  {
   get
   {
    return boundarySlidersHAlignment;
   }
   set
   {
    boundarySlidersHAlignment = value;
    Invalidate();
   }
  }

  /// <summary>
  /// Determines the vertical alignment behavior of the boundary sliders relative to the overall bounds of the control, Can extend on the top or the bottom,
  /// or be aligned within the bounds of the control.
  /// </summary>
  public SliderAlignmentV BoundarySlidersVAlignment
  {
   get
   {
    return boundarySlidersVAlignment;
   }
   set
   {
    boundarySlidersVAlignment = value;
    Invalidate();
   }
  }

  /// <summary>
  /// Determines the vertical alignment behavior of the play marker relative to the overall bounds of the control.  Can be flush at the top or the bottom,
  /// or be vertically centered.
  /// </summary>
  public SliderAlignmentV PlayMarkerVAlignment
  {
   get
   {
    return playMarkerVAlignment;
   }
   set
   {
    playMarkerVAlignment = value;
    Invalidate();
   }
  }

  /// <summary>
  /// Determines the vertical alignment behavior of the text band relative to the
  /// upper and lower sliders.  Can be flush at the top of the bounds or the bottom of
  /// the bounds, or it can be vertically centered.  Note that the sliders can still
  /// overlay the text.
  /// </summary>
  public SliderAlignmentV TextVAlignment
  {
   get
   {
    return textVAlignment;
   }
   set
   {
    textVAlignment = value;
    Invalidate();
   }
  }

  /// <summary>
  /// The normalized start value.
  /// </summary>
  public double StartValue
  {
   get
   {
    return this.startValue;
   }
   set
   {
    // I realize this looks redundant, but if we increment an array counter by one, sometimes the max wraps back to zero
    // in the actual array index, and this becomes a problem if this value represents an index into an array, so we have these
    // silent boundary checks
    if (value < 0) value = 0;
    if (value > 1) value = 1;
    // Values are clamped to [0,1] and only a real change repaints and raises the event, so
    // repeated drags against a limit stay silent. StartValue is not held at or below EndValue
    // here; only mouse dragging keeps that order.
    if (this.startValue != value)
    {
     this.startValue = value;
     // updateSliders repaints synchronously, so handlers run after the new position has been
     // drawn. Handlers receive null EventArgs.
     this.updateSliders();

     // Raise event that notification of value change has occurred.
     if (this.StartValueChanged != null)
      this.StartValueChanged(this, null);
    }
   }
  }

  /// <summary>
  /// The normalized end value.
  /// </summary>
  public double EndValue
  {
   get
   {
    return this.endValue;
   }
   set
   {
    // I realize this looks redundant, but if we increment an array counter by one, sometimes the max wraps back to zero
    // in the actual array index, and this becomes a problem if this value represents an index into an array, so we have these
    // silent boundary checks
    if (value < 0) value = 0;
    if (value > 1) value = 1;
    // Same clamp and change test as StartValue; EndValue is not kept at or above StartValue except
    // while dragging.
    if (this.endValue != value)
    {
     this.endValue = value;
     this.updateSliders();

     // Raise event that notification of value change has occurred.
     if (this.EndValueChanged != null)
      this.EndValueChanged(this, null);
    }
   }
  }

  /// <summary>
  /// The normalized current value.
  /// </summary>
  public double PlayPosition
  {
   get
   {
    return this.playPosition;
   }
   set
   {
    // I realize this looks redundant, but if we increment an array counter by one, sometimes the max wraps back to zero
    // in the actual array index, and this becomes a problem if this value represents an index into an array, so we have these
    // silent boundary checks
    if (value < 0) value = 0;
    if (value > 1) value = 1;
    // Clamped only to [0,1]; the play position may lie outside the start to end range.
    if (this.playPosition != value)
    {
     this.playPosition = value;
     this.updateSliders();

     // Raise event that notification of value change has occurred.
     if (this.CurrentValueChanged != null)
      this.CurrentValueChanged(this, null);
    }
   }
  }

  /// <summary>
  /// If false, the current time slider will not be shown.
  /// </summary>
  public bool PlayPositionVisible
  {
   get
   {
    return playPositionVisible;

   }
   set
   {
    // Only a change invalidates.
    if (playPositionVisible != value)
    {
     playPositionVisible = value;
     Invalidate();
    }
   }
  }

		#endregion Properties 

		#region Images (1) 

  // Image for the start button.
  [DefaultValue(null)]
  public Image Button1Up
  {
   get
   {
    return this.button1Up;
   }
   set
   {
    button1Up = value;
    Invalidate();
   }
  }

  // Image for the start button while hovered or dragged.
  [DefaultValue(null)]
  public Image Button1Over
  {
   get
   {
    return this.button1Over;
   }
   set
   {
    button1Over = value;
    Invalidate();
   }
  }

  // Image for the end button.
  [DefaultValue(null)]
  public Image Button2Up
  {
   get
   {
    return this.button2Up;
   }
   set
   {
    button2Up = value;
    Invalidate();
   }
  }

  // Image for the end button while hovered or dragged.
  [DefaultValue(null)]
  public Image Button2Over
  {
   get
   {
    return this.button2Over;
   }
   set
   {
    button2Over = value;
    Invalidate();
   }
  }

  // Image for the current time button.
  [DefaultValue(null)]
  public Image PlayMarkerUp
  {
   get
   {
    return this.playMarkerUp;
   }
   set
   {
    playMarkerUp = value;
    Invalidate();
   }
  }

  // Image for the current time button while hovered or dragged.
  [DefaultValue(null)]
  public Image PlayMarkerOver
  {
   get
   {
    return this.playMarkerOver;
   }
   set
   {
    playMarkerOver = value;
    Invalidate();
   }
  }

   /// <summary>
  /// Determines the skin drawn as the background of the control.  If not set, draws
  /// a default gray/gradient scheme.
  /// </summary>
  [DefaultValue(null)]
  public Skin BackgroundSkin
  {
   get
   {
    return this.backgroundSkin;
   }
   set
   {
    backgroundSkin = value;
    Invalidate();
   }
  }

   /// <summary>
   /// Determines the skin drawn for the highlight region showing the selected
   /// time between the start boundary and end boundary.  If not set, draws
   /// a default green scheme.
   /// </summary>
   [DefaultValue(null)]
   public Skin SelectedRegionSkin
   {
    get
    {
     return this.selectedRegionSkin;
    }
    set
    {
     selectedRegionSkin = value;
     Invalidate();
    }
   }

  #region Step Controls

  /// <summary>
  /// The amount to add or subtract for a large step.
  /// </summary>
  public double LargeStep
  {
   get
   {
    return this.largeStep;
   }
   set
   {
    this.largeStep = value;
   }
  }

  /// <summary>
  /// The amount to add or subtract for a small step.
  /// </summary>
  public double SmallStep
  {
   get
   {
    return this.smallStep;
   }
   set
   {
    this.smallStep = value;
   }
  }

  #endregion
 

		#endregion Images 

		#region Methods (30) 

  /// <summary>
  /// Default size 704x56; every mouse, paint and size handler is wired here.
  /// </summary>
  private void InitializeComponent()
  {
   // 
   // BoundaryTrimmer
   // 
   this.BackColor = System.Drawing.Color.DimGray;
   this.Size = new System.Drawing.Size(704, 56);
   this.SizeChanged += new System.EventHandler(this.ZoomSlider_SizeChanged);
   this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ZoomSlider_MouseUp);
   this.MouseLeave += new System.EventHandler(this.ZoomSlider_MouseLeave);
   this.Paint += new System.Windows.Forms.PaintEventHandler(this.ZoomSlider_Paint);
   this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ZoomSlider_MouseMove);
   this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ZoomSlider_MouseDown);

  }

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
   // Assigned images and skins are not disposed here; whoever supplies them keeps ownership.
   base.Dispose(disposing);
  }

  private void ZoomSlider_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
  {
   Rectangle startBounds = this.getStartButtonBounds();
   Rectangle endBounds = this.getEndButtonBounds();
   Rectangle playMarkerBounds = this.getPlayMarkerBounds();

   // The start button's width is used for both clamps. A button pushed fully off an edge is pulled
   // back so it stays clickable. Example: width 704, button 20, InsideBounds, StartValue 1 gives
   // left 704, which becomes 684; EndValue 0 gives left -20, which becomes 0.
   var buttonSize = startBounds.Width;
   if (startBounds.Left > this.Width - buttonSize)
    startBounds = new Rectangle(this.Width - buttonSize, startBounds.Top, buttonSize, startBounds.Height);
   if (endBounds.Right < buttonSize)
    endBounds = new Rectangle(0, endBounds.Top, buttonSize, endBounds.Height);

   // This is a little hack to not trap the user into always dragging the end slider, which is harder to
   // manipulate, if the two sliders somehow get into the same mouse constraints.
   bool startTest = startBounds.Contains(e.X, e.Y) && StartDraggingEnabled;
   bool endTest = endBounds.Contains(e.X, e.Y) && EndDraggingEnabled;
   // When both buttons are hit, a press in the left half picks the end button and a press in the
   // right half picks the start button. At the left edge only the end can move right, and at the
   // right edge only the start can move left.
   if (startTest && endTest)
   {
    if (e.X < this.Width / 2)
     startTest = false;
    else
     endTest = false;
   }
   // End hack

   if (startTest)
   {
    // Drags move the value by pixel deltas from this anchor, not to the absolute pointer position.
    this.dragStartX = e.X;
    this.sliderBeingDragged = SliderId.Start;
    this.Invalidate();
   }
   else if (endTest)
   {
    this.dragStartX = e.X;
    this.sliderBeingDragged = SliderId.End;
    this.Invalidate();
   }
   else if (playMarkerBounds.Contains(e.X, e.Y) && PlayMarkerDraggingEnabled)
   {
    this.dragStartX = e.X;
    this.sliderBeingDragged = SliderId.PlayMarker;
    this.Invalidate();
   }
   else
    this.sliderBeingDragged = SliderId.None;

  }

  private void ZoomSlider_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
  {
   if (this.sliderBeingDragged == SliderId.Start)
   {
    var old = this.StartValue;
    // The pixel delta is normalized by the width, e.g. a 70 px move on a 704 px control adds about
    // 0.0994. Math.Min stops start from passing end.
    var newValue = this.StartValue + (double)(e.X - this.dragStartX) / (double)this.Width;
    this.StartValue = Math.Min(newValue, this.EndValue);

    // The anchor only advances when the value changed. Once pinned at a limit, the pointer must
    // come back past the anchor before the slider moves again.
    if (old != this.StartValue)
     this.dragStartX = e.X;
   }
   else if (this.sliderBeingDragged == SliderId.End)
   {
    var old = this.EndValue;
    var newValue = this.EndValue + (double)(e.X - this.dragStartX) / (double)this.Width;
    this.EndValue = Math.Max(newValue, this.StartValue);

    if (old != this.EndValue)
     this.dragStartX = e.X;
   }
   else if (this.sliderBeingDragged == SliderId.PlayMarker)
   {
    var old = PlayPosition;
    // No Min or Max against the boundaries, so the play marker can be dragged outside the
    // selection.
    this.PlayPosition += (double)(e.X - this.dragStartX) / (double)this.Width;

    if (old != this.PlayPosition)
     this.dragStartX = e.X;
   }
   else
   {
    // The hover path mirrors the MouseDown hit test, so the highlight shows the slider a press
    // would grab.
    Rectangle startBounds = this.getStartButtonBounds();
    Rectangle endBounds = this.getEndButtonBounds();
    Rectangle playMarkerBounds = this.getPlayMarkerBounds();

    var buttonSize = startBounds.Width;
    if (startBounds.Left > this.Width - buttonSize)
     startBounds = new Rectangle(this.Width - buttonSize, startBounds.Top, buttonSize, startBounds.Height);
    if (endBounds.Right < buttonSize)
     endBounds = new Rectangle(0, endBounds.Top, buttonSize, endBounds.Height);

    // This is a little hack to not trap the user into always dragging the end slider, which is harder to
    // manipulate, if the two sliders somehow get into the same mouse constraints.
    bool startTest = startBounds.Contains(e.X, e.Y) && StartDraggingEnabled;
    bool endTest = endBounds.Contains(e.X, e.Y) && EndDraggingEnabled;
    if (startTest && endTest)
    {
     if (e.X < this.Width / 2)
      startTest = false;
     else
      endTest = false;
    }
    // End hack

    if (startTest)
    {
     this.mouseOverSlider = SliderId.Start;
     this.Invalidate();
    }
    else if (endTest)
    {
     this.mouseOverSlider = SliderId.End;
     this.Invalidate();
    }
    else if (playMarkerBounds.Contains(e.Location) && PlayMarkerDraggingEnabled)
    {
     this.mouseOverSlider = SliderId.PlayMarker;
     this.Invalidate();
    }
    else if (!startBounds.Contains(e.Location) && !endBounds.Contains(e.Location) && !playMarkerBounds.Contains(e.Location))
    {
     this.mouseOverSlider = SliderId.None;
     this.Invalidate();
    }
   }
  }

  private void ZoomSlider_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
  {
   this.sliderBeingDragged = SliderId.None;
   this.Invalidate();
  }

  /// <summary>
  /// Leaving the control also ends any drag in progress.
  /// </summary>
  private void ZoomSlider_MouseLeave(object sender, EventArgs e)
  {
   this.sliderBeingDragged = SliderId.None;
   this.Invalidate();
  }

  /// <summary>
  /// Order matters: the selected region is drawn under the sliders, the boundary sliders over the
  /// play marker, and the text over everything. A disabled control shows only the background and
  /// the text.
  /// </summary>
  private void ZoomSlider_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
  {
   // Paint the background of the control.
   this.paintBackground(e.Graphics);

   if (this.Enabled)
   {
    // Paint the selected region under any sliders.
    this.paintSelectedRegion(e.Graphics);

    // Paint the slider for the current time.
    this.paintCurrentSlider(e.Graphics);

    // Paint the slider for the start time.
    this.paintStartSlider(e.Graphics);

    // Paint the slider for the end time.
    this.paintEndSlider(e.Graphics);
   }

   // Paint the overlay text.
   this.paintTextOverlay(e.Graphics);
  }

  private void ZoomSlider_SizeChanged(object sender, EventArgs e)
  {
   this.updateSliders();
  }

  /// <summary>
  /// base.OnMouseLeave raises MouseLeave, so ZoomSlider_MouseLeave ends the drag before the hover
  /// highlight is cleared here.
  /// </summary>
  protected override void OnMouseLeave(EventArgs e)
  {
   base.OnMouseLeave(e);

   // Unhighlight any buttons that might have been highlighted as a result of mouse hovering.
   if (this.mouseOverSlider != SliderId.None)
   {
    this.mouseOverSlider = SliderId.None;
    this.Invalidate();
   }
  }

  private void updateSliders()
  {
   // Refresh paints immediately instead of waiting for the next invalidation, so every step of a
   // drag is drawn.
   this.Refresh();
  }

  private Rectangle InnerRectangle
  {
   get
   {
    return new Rectangle(1, 1, Width - 1, Height - 1);
   }
  }

  /// <summary>
  /// The region runs from the start button's left to the end button's right, so it covers both
  /// buttons whatever the alignment.
  /// </summary>
  private void paintSelectedRegion(Graphics g)
  {
   Rectangle start = this.getStartButtonBounds();
   Rectangle end = this.getEndButtonBounds();

   if (this.selectedRegionSkin == null)
   {
    // Paint the gradient bar.
    RectangleF rect = new RectangleF(
     (float)start.Left,
     0,
     (float)(end.Right - start.Left),
     (float)Height
    );

    g.FillRectangle(Brushes.DarkGreen, rect);
    GraphicsUtils.FillGlassRectangle(g, rect, Color.Green, 0.5f);
   }
   else
   {
    var region = new RectangleF(
     (float)start.Left,
     0,
     (float)(end.Right - start.Left),
     (float)Height
    );

    // The skin is painted over the whole control and clipped to the region, so it is never
    // stretched to the region's width. ResetClip then clears all clipping, not only this region.
    g.SetClip(region, CombineMode.Intersect);
    this.selectedRegionSkin.PaintTo(g, 0, 0, Width, Height);
    g.ResetClip();
   }

  }

  private void paintTextOverlay(Graphics g)
  {
   Rectangle start = this.getStartButtonBounds();
   Rectangle end = this.getEndButtonBounds();

   int textBandHeight = this.textMarginHeight;
   // The band spans the gap between the start button's right edge and the end button's left edge.
   // NoClip lets centered text spill past it when the gap is narrower than the text.
   int textBandVOffsetFromTop = getVertOffsetFromTop(this.textVAlignment, textBandHeight, Height);

   System.Drawing.RectangleF textRectAvoidingSliderButtons = new RectangleF(
    start.Right,
    textBandVOffsetFromTop,
    end.Left - start.Right,
    textBandHeight
   );

   if (!string.IsNullOrEmpty(this.Text))
   {
    g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
    StringFormat sf = new StringFormat();
    sf.LineAlignment = StringAlignment.Center;
    sf.Alignment = StringAlignment.Center;
    sf.Trimming = StringTrimming.None;
    sf.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit | StringFormatFlags.NoClip;

    // Paint drop shadow, if present
    if (!this.textShadowColor.IsEmpty)
    {
     // The shadow is drawn at all eight one-pixel offsets around the text, outlining it, before
     // the text itself is drawn on top.
     RectangleF shadowRect = textRectAvoidingSliderButtons;
     shadowRect.Offset(0, -1);
     g.DrawString(Text, this.Font, new SolidBrush(this.textShadowColor), shadowRect, sf);
     shadowRect.Offset(1, 0);
     g.DrawString(Text, this.Font, new SolidBrush(this.textShadowColor), shadowRect, sf);
     shadowRect.Offset(0, 1);
     g.DrawString(Text, this.Font, new SolidBrush(this.textShadowColor), shadowRect, sf);
     shadowRect.Offset(0, 1);
     g.DrawString(Text, this.Font, new SolidBrush(this.textShadowColor), shadowRect, sf);
     shadowRect.Offset(-1, 0);
     g.DrawString(Text, this.Font, new SolidBrush(this.textShadowColor), shadowRect, sf);
     shadowRect.Offset(-1, 0);
     g.DrawString(Text, this.Font, new SolidBrush(this.textShadowColor), shadowRect, sf);
     shadowRect.Offset(0, -1);
     g.DrawString(Text, this.Font, new SolidBrush(this.textShadowColor), shadowRect, sf);
     shadowRect.Offset(0, -1);
     g.DrawString(Text, this.Font, new SolidBrush(this.textShadowColor), shadowRect, sf);
    }
    g.DrawString(Text, this.Font, new SolidBrush(ForeColor), textRectAvoidingSliderButtons, sf);
   }
  }

  private void paintStartSlider(Graphics g)
  {
   Rectangle bounds = this.getStartButtonBounds();
   bool dragging = (this.sliderBeingDragged == SliderId.Start);

   // The built-in face and border are drawn only when there is no Up image. If the Up image exists
   // but the Over image is null while hovered or dragged, a plain face without a border is drawn.
   if (this.button1Up == null)
   {
    var boundsF = (RectangleF)bounds;
    var fieldF = new RectangleF(boundsF.Left + 1, boundsF.Top + 1, boundsF.Width - 1, boundsF.Height - 1);
    ControlUtils.DrawButtonFace(g, fieldF, true, dragging);
    ControlUtils.DrawButtonBorder(g, boundsF);
   }
   else
   {
    Image image = dragging || (this.mouseOverSlider == SliderId.Start) ? this.button1Over : this.button1Up;
    if (image != null)
    {
     // Clears any transform on g for the rest of this paint pass as well.
     g.ResetTransform();
     g.DrawImage(image, bounds);
    }
    else
     ControlUtils.DrawButtonFace(g, bounds, true, dragging);
   }

  }

  private void paintEndSlider(Graphics g)
  {
   Rectangle bounds = this.getEndButtonBounds();
   bool dragging = (this.sliderBeingDragged == SliderId.End);

   if (this.button2Up == null)
   {
    var boundsF = (RectangleF)bounds;
    var fieldF = new RectangleF(boundsF.Left + 1, boundsF.Top + 1, boundsF.Width - 1, boundsF.Height - 1);
    ControlUtils.DrawButtonFace(g, fieldF, true, dragging);
    ControlUtils.DrawButtonBorder(g, boundsF);
   }
   else
   {
    Image image = dragging || (this.mouseOverSlider == SliderId.End) ? this.button2Over : this.button2Up;
    if (image != null)
     g.DrawImage(image, bounds);
    else
     ControlUtils.DrawButtonFace(g, bounds, true, dragging);
   }
  }

  private void paintCurrentSlider(Graphics g)
  {
   // Hiding the marker cancels a drag on it, so showing it again does not resume a drag with the
   // button already released.
   if (!this.playPositionVisible)
   {
    // we don't want weirdness when it becomes visible again to still be dragging although the mouse
    // button is no longer down
    if (sliderBeingDragged == SliderId.PlayMarker)
     sliderBeingDragged = SliderId.None;
    return;
   }

   bool dragging = (this.sliderBeingDragged == SliderId.PlayMarker);

   Rectangle bounds = this.getPlayMarkerBounds();
   if (this.playMarkerUp == null)
   {
    var boundsF = (RectangleF)bounds;
    var fieldF = new RectangleF(boundsF.Left + 1, boundsF.Top + 1, boundsF.Width - 1, boundsF.Height - 1);
    ControlUtils.DrawButtonFace(g, fieldF, true, dragging);
    ControlUtils.DrawButtonBorder(g, boundsF);
   }
   else
   {
    Image image = dragging || (this.mouseOverSlider == SliderId.PlayMarker) ? this.playMarkerOver : this.playMarkerUp;
    if (image != null)
     g.DrawImage(image, bounds);
    else
     ControlUtils.DrawButtonFace(g, bounds, true, dragging);
   }

  }

  private void paintBackground(Graphics g)
  {
   if (this.backgroundSkin != null)
    this.backgroundSkin.PaintTo(g, 0, 0, Width, Height);
   else
    GraphicsUtils.FillGradientRectangleAlongY(g,
     new RectangleF(0, 0, Width, Height),
     Color.Silver,
     Color.Gray
    );
  }

  #region Button Alignment

  private Rectangle getStartButtonBounds()
  {
   // Example: width 704, StartValue 0.25, 20 px button gives 176 for InsideBounds, 156 for
   // OutsideBounds and 166 for Centered. The int cast truncates.
   Size totalButtomSize = this.getButtonSize(this.button1Up);
   int left = (int)(this.startValue * Width);
   switch (this.boundarySlidersHAlignment)
   {
    case SliderAlignmentH.OutsideBounds:
     left -= totalButtomSize.Width;
     break;
    case SliderAlignmentH.Centered:
     left -= totalButtomSize.Width / 2;
     break;
    case SliderAlignmentH.InsideBounds:
     // Nothing to do...
     break;
   }
   int top = getVertOffsetFromTop(this.boundarySlidersVAlignment, totalButtomSize.Height, Height);

   return new Rectangle(
    left,
    top,
    totalButtomSize.Width,
    totalButtomSize.Height

   );
  }

  private Rectangle getEndButtonBounds()
  {
   Size totalButtomSize = this.getButtonSize(this.button2Up);
   int left = (int)(endValue * Width);
   // OutsideBounds has no case because the end button then starts exactly at its value.
   switch (this.boundarySlidersHAlignment)
   {
    case SliderAlignmentH.InsideBounds:
     left -= totalButtomSize.Width;
     break;
    case SliderAlignmentH.Centered:
     left -= totalButtomSize.Width / 2;
     break;
   }
   int top = getVertOffsetFromTop(this.boundarySlidersVAlignment, totalButtomSize.Height, Height);

   return new Rectangle(
    left,
    top,
    totalButtomSize.Width,
    totalButtomSize.Height

   );
  }

  private Rectangle getPlayMarkerBounds()
  {
   Size totalButtomSize = this.getButtonSize(this.playMarkerUp);
   // The play marker is always centered on its position; horizontal alignment does not apply to
   // it.
   int left = (int)(playPosition * Width) - totalButtomSize.Width / 2;
   int top = getVertOffsetFromTop(this.playMarkerVAlignment, totalButtomSize.Height, Height);

   return new Rectangle(
    left,
    top,
    totalButtomSize.Width,
    totalButtomSize.Height

   );
  }

  /// <summary>
  /// Example: height 56 and image 20 give 36 for FlushBottom and 18 for Centered. An image taller
  /// than the control gives a negative offset.
  /// </summary>
  private int getVertOffsetFromTop(SliderAlignmentV vAlignment, int imageHeight, int totalHeight)
  {
   switch (vAlignment)
   {
    case SliderAlignmentV.FlushTop:
     return 0;
    case SliderAlignmentV.FlushBottom:
     return totalHeight - imageHeight;
    case SliderAlignmentV.Centered:
     var vdiff = totalHeight - imageHeight;
     return vdiff / 2;
   }
   return 0;
  }

  /// <summary>
  /// Without an Up image a button is 20 px wide and as tall as the control. Over images are drawn
  /// scaled into the size taken from the Up image.
  /// </summary>
  private Size getButtonSize(Image button)
  {
   return new Size(
    button != null ? button.Width : 20,
    button != null ? button.Height : Height
   );
  }

  #endregion

		#endregion Methods 

		#region Fields (34) 

  /// <summary>
  /// Normalized to [0,1]. Start and end both begin at 0, so the initial selection covers only the
  /// buttons.
  /// </summary>
  private double startValue;
  private double endValue;
  private double playPosition;
  private double largeStep = 0.01;
  private double smallStep = 0.001;

  private SliderAlignmentV textVAlignment = SliderAlignmentV.Centered;
  private Color textShadowColor = Color.Empty;
  private int textMarginHeight = 21;

  // Images for the slider buttons.
  private Image button1Up;
  private Image button1Over;
  private Image button2Up;
  private Image button2Over;
  private Image playMarkerUp;
  private Image playMarkerOver;
  private Skin backgroundSkin;
  private Skin selectedRegionSkin;

  private SliderAlignmentH boundarySlidersHAlignment = SliderAlignmentH.InsideBounds;
  /// <summary>
  /// Defaults to FlushTop, the enum's zero member.
  /// </summary>
  private SliderAlignmentV boundarySlidersVAlignment;
  private SliderAlignmentV playMarkerVAlignment = SliderAlignmentV.FlushTop;

  /// <summary>
  /// Pixel x of the pointer when the value last changed during a drag.
  /// </summary>
  private int dragStartX = 0;
  private SliderId sliderBeingDragged = SliderId.None;
  private SliderId mouseOverSlider = SliderId.None;
  private bool playPositionVisible = false;

		#endregion Fields 
	}
}
