/*
 * Holds a scroll position as a fraction from 0 to 1 and draws it as a slider whose length follows
 * SliderProportion, the visible fraction of the content. updateSlider turns Value,
 * SliderProportion and the orientation into the slider's pixel offset and length. The mouse
 * handlers read those pixels back. Dragging sets Value from where the slider is. A click beside
 * the slider or on an end button applies one step at once, then a one-shot timer repeats small
 * steps toward the target coordinate until it lies inside the slider or the mouse is released.
 * Value and proportion changes raise ValueChanged and ViewportChanged, and OnLargeStepRequested
 * lets a subscriber take over a click beside the slider.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using R3.Avalanche;


namespace R3.Avalanche.Controls
{
    /// <summary>
    /// A standalone scroll bar component capable of indicating what proportion of the content length can be viewed.
    /// For example, to represent a view port that can contain 10% of the total content, set SliderProportion to 0.1.
    /// The size of the scroll slider will be proportional to the value of SliderProportion.
    /// </summary>
    [DesignerCategory("code")]
    public class ProportionScrollBar : Control
    {
        /// <summary>
        /// Only darkerBluePen and lightestBluePen are drawn with, for the grip lines in
        /// drawTactileGrips.
        /// </summary>
        private Pen lighterBluePen = new Pen(Color.FromArgb(213,220,241));
        private Pen lightestBluePen = new Pen(Color.FromArgb(219,225,243));
        private Pen darkerBluePen = new Pen(Color.FromArgb(177,184,204));
        private Pen darkestBluePen = new Pen(Color.FromArgb(147,153,170));
        /// <summary>
        /// When barSkin is null the slider is drawn with ControlUtils; otherwise the skin paints
        /// it.
        /// </summary>
        private ButtonSkin barSkin;
        private ButtonSkin buttonsSkin;
        private Orientation orientation;
        private bool inverseDirection;
        private Color backColorLight;
        private Color backColorDark;
        /// <summary>
        /// Kept in [0, 1] by the Value setter.
        /// </summary>
        private double currentValue;
        /// <summary>
        /// Fraction of the content that fits in the view; at 1 or more the slider is hidden and
        /// there is nothing to scroll.
        /// </summary>
        private double sliderProportion = 0.1;
        /// <summary>
        /// Both steps are fractions of the whole range, not pixels: 0.01 is one hundredth of the
        /// track.
        /// </summary>
        private double largeStep = 0.01;
        private double smallStep = 0.001;
        /// <summary>
        /// Pixel offset of the slider from the start of InnerRectangle, not from the control's
        /// edge; mouse coordinates are shifted by a button length to match it.
        /// </summary>
        private int sliderLeftOrTop;
        /// <summary>
        /// Slider length in pixels, never under 20 so it stays grabbable.
        /// </summary>
        private int sliderWidthOrHeight;
        /// <summary>
        /// Where inside the slider the drag was grabbed, so the slider keeps that point under the
        /// mouse instead of jumping its edge to it.
        /// </summary>
        private int dragStartXorY;
        private bool dragging;
        /// <summary>
        /// False when SliderProportion is 1 or more; mouse-downs are then ignored and both buttons
        /// are disabled.
        /// </summary>
        private bool sliderVisible;
        /// <summary>
        /// One-shot timer re-armed on every tick; SynchronizingObject makes Elapsed run on this
        /// control's UI thread, so the handler may touch Value and repaint.
        /// </summary>
        private System.Timers.Timer scrollTimer;
        /// <summary>
        /// Target coordinate, in the same space as sliderLeftOrTop, that auto-scroll moves the
        /// slider toward; null means no auto-scroll.
        /// </summary>
        private int? scrollingToMouseCoord;
        public event EventHandler ValueChanged;
        public event EventHandler ViewportChanged;
        /// <summary>
        /// Raised when the user clicks outside the slider, before the large step is applied
        /// </summary>
        public event EventHandler<HandleableEventArgs<double>> OnLargeStepRequested;
        public SkinButton increaseButton;
        public SkinButton decreaseButton;
        private bool showScrollButtons;

        public ProportionScrollBar()
        {
            BackColor = Color.DimGray;
            Size = new Size(704, 56);
            // Subscribed only after Size is set above, because the handler lays out increaseButton
            // and decreaseButton, which are still null at that point.
            SizeChanged += handleSizeChanged;
            MouseUp += new MouseEventHandler(handleMouseUp);
            Paint += new PaintEventHandler(handlePaint);
            MouseMove += new MouseEventHandler(handleMouseMove);
            MouseDown += new MouseEventHandler(handleMouseDown);

            // The 50 ms interval is always replaced by startScrollTimer before the timer starts.
            scrollTimer = new System.Timers.Timer(50);
            scrollTimer.SynchronizingObject = this;
            scrollTimer.AutoReset = false;
            scrollTimer.Elapsed += new System.Timers.ElapsedEventHandler(handleScrollTimerElapsed);

            buttonsSkin = ControlUtils.DefaultButtonSkin;
            orientation = Orientation.Horizontal;

            increaseButton = new SkinButton();
            increaseButton.Parent = this;
            increaseButton.GlyphAlign = GlyphAlignment.Center;
            increaseButton.Skin = ControlUtils.DefaultButtonSkin;
            increaseButton.TabStop = false;
            increaseButton.MouseDown += new MouseEventHandler(handleIncreaseButtonMouseDown);
            increaseButton.MouseUp += new MouseEventHandler(handleMouseUp);

            decreaseButton = new SkinButton();
            decreaseButton.Parent = this;
            decreaseButton.GlyphAlign = GlyphAlignment.Center;
            decreaseButton.Skin = ControlUtils.DefaultButtonSkin;
            decreaseButton.TabStop = false;
            decreaseButton.MouseDown += new MouseEventHandler(handleDecreaseButtonMouseDown);
            decreaseButton.MouseUp += new MouseEventHandler(handleMouseUp);

            // Buttons start hidden because showScrollButtons is false until ShowScrollButtons is
            // set.
            updateButtonVisibilities();
            updateButtonPositionsAndGlyphs();

            // User painting with double buffering; ResizeRedraw repaints the whole control
            // whenever its size changes.
            SetStyle(System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.ResizeRedraw | System.Windows.Forms.ControlStyles.SupportsTransparentBackColor | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
        }

        private void updateButtonVisibilities()
        {
            increaseButton.Visible = showScrollButtons;
            decreaseButton.Visible = showScrollButtons;
        }

        /// <summary>
        /// Position and glyphs of the scroll buttons depending on the current orientation and dimensions
        /// </summary>
        private void updateButtonPositionsAndGlyphs()
        {
            // Each button is as long as the bar is thick, up to 40 px, less 3 px. With the default
            // 704x56, decrease sits at (1,1,37,54) and increase at x = 704 - 40 + 2 = 666, so its
            // right edge is at 702, one pixel inside the border.
            if (orientation == Orientation.Horizontal)
            {
                int buttonWidth = Math.Min(Height, 40);

                decreaseButton.SetBounds(1, 1, buttonWidth - 3, Height - 2);
                increaseButton.SetBounds(Width - buttonWidth + 3 - 1, 1, buttonWidth - 3, Height - 2);

                decreaseButton.GlyphImage = ControlsResources.ArrowLeft;
                increaseButton.GlyphImage = ControlsResources.ArrowRight;
            }
            else
            {
                // Same layout along the vertical axis, with the increase button at the bottom.
                int buttonHeight = Math.Min(Width, 40);

                decreaseButton.SetBounds(1, 1, Width - 2, buttonHeight - 3);
                increaseButton.SetBounds(1, Height - buttonHeight - 1 + 3, Width - 2, buttonHeight - 3);

                decreaseButton.GlyphImage = ControlsResources.ArrowUp;
                increaseButton.GlyphImage = ControlsResources.ArrowDown;
            }
        }

        /// <summary>
        /// Detaches the buttons and their handlers before disposing them, then lets the base class
        /// finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                increaseButton.Parent = null;
                increaseButton.MouseDown -= this.handleIncreaseButtonMouseDown;
                increaseButton.MouseUp -= handleMouseUp;
                decreaseButton.Parent = null;
                decreaseButton.MouseDown -= this.handleDecreaseButtonMouseDown;
                decreaseButton.MouseUp -= handleMouseUp;
                increaseButton.Dispose();
                decreaseButton.Dispose();
            }
            base.Dispose(disposing);
        }

        private void handleIncreaseButtonMouseDown(object sender, EventArgs e)
        {
            // Value clamps, so at 1 the step changes nothing and ValueChanged is not raised.
            Value += smallStep;
            // The target lies past the end of the track the slider moves towards, so the timer
            // keeps stepping up every 40 ms until the mouse is released.
            scrollingToMouseCoord = inverseDirection ? 0 : (orientation == Orientation.Horizontal ? Width : Height);
            // The first repeat waits 400 ms; handleScrollTimerElapsed then re-arms at 40 ms while
            // the target is still outside the slider.
            startScrollTimer(400);
        }

        private void handleDecreaseButtonMouseDown(object sender, EventArgs e)
        {
            Value -= smallStep;
            // Target 0 stops the stepping once the slider reaches the start, because 0 is not less
            // than a slider left of 0. With InverseDirection the target is the far end instead.
            scrollingToMouseCoord = inverseDirection ? (orientation == Orientation.Horizontal ? Width : Height) : 0;
            startScrollTimer(400);
        }

        #region Property accessors

        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                // Width or Height changes below raise SizeChanged, which lays out the buttons
                // again and recomputes the slider.
                orientation = value;
                switch (orientation)
                {
                    case Orientation.Horizontal:
                        {
                            // The slider can't be too high on a horizontal scroll bar
                            if (Height > 80)
                                Height = 80;
                            // Likewise, the scroll bar can't be too narrow
                            if (Width < 120)
                                Width = 120;

                            break;
                        }
                    case Orientation.Vertical:
                        {
                            // The slider can't be too wide on a vertical scroll bar
                            if (Width > 80)
                                Width = 80;
                            // Likewise, the scroll bar can't be too short
                            if (Height < 120)
                                Height = 120;

                            break;
                        }
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Indicates that a smaller value (smaller by: ratio viewable x length of content) is in 
        /// the upper left - for example vertical scrollbar where the first document line is at the top.
        /// </summary>
        public bool InverseDirection
        {
            get { return inverseDirection; }
            set
            {
                inverseDirection = value;
                // The same Value maps to the mirrored pixel offset, so the slider must be placed
                // again.
                updateSlider();
            }
        }

        /// <summary>
        /// Indicates whether or not the scroll buttons on the ends should be shown.
        /// Defaults to false
        /// </summary>
        public bool ShowScrollButtons
        {
            get { return showScrollButtons; }
            set
            {
                showScrollButtons = value;
                // Only visibility changes here; mouse coordinates and InnerRectangle read
                // showScrollButtons directly, so they follow at once.
                updateButtonVisibilities();
            }
        }

        public double Value
        {
            get { return this.currentValue; }
            set
            {
                if (double.IsNaN(value))
                    Utils.Devel.DebuggerBreak();
                
                // Clamp in the range [0, 1]
                if (value < 0)
                    value = 0;
                if (value > 1)
                    value = 1;

                // The event fires only on a real change: at 1.0, adding a step clamps back to 1
                // and nothing is raised.
                if (currentValue != value)
                {
                    currentValue = value;
                    // The slider is moved before ValueChanged is raised, so subscribers see a bar
                    // that already matches the new value.
                    updateSlider();
                    if (ValueChanged != null)
                        ValueChanged.Invoke(this, null);
                }
            }
        }

        public double SliderProportion
        {
            get { return this.sliderProportion; }
            set
            {
                // No clamp here; values of 1 or more hide the slider in updateSlider.
                if (sliderProportion != value)
                {
                    sliderProportion = value;
                    updateSlider();
                    if (ViewportChanged != null)
                        ViewportChanged.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// The size of the increment when the scrollbar is clicked outside the slider
        /// </summary>
        public double LargeStep
        {
            get { return largeStep; }
            // Used by clicks beside the slider, once per click, before auto-scroll takes over with
            // SmallStep.
            set { largeStep = value; }
        }

        /// <summary>
        /// The size of the increment when the scroll up or down buttons are pressed
        /// </summary>
        public double SmallStep
        {
            // Used by the end buttons and by every auto-scroll tick.
            get { return smallStep; }
            set { smallStep = value; }
        }

        [DefaultValue((string)null)]
        public ButtonSkin BarSkin
        {
            get { return this.barSkin; }
            set
            {
                // null returns the slider to the ControlUtils look.
                this.barSkin = value;
                this.Invalidate();
            }
        }

        [DefaultValue((string)null)]
        public ButtonSkin ButtonsSkin
        {
            get { return this.buttonsSkin; }
            set
            {
                this.buttonsSkin = value;
                // The skin goes straight to both buttons.
                increaseButton.Skin = value;
                decreaseButton.Skin = value;
            }
        }

        public Color BackColorLight
        {
            get { return this.backColorLight; }
            set
            {
                // The two back colours are the ends of the gradient in paintBackground; the dark
                // one also draws the edge line.
                this.backColorLight = value;
                this.Invalidate();
            }
        }

        public Color BackColorDark
        {
            get { return this.backColorDark; }
            set
            {
                this.backColorDark = value;
                this.Invalidate();
            }
        }
        #endregion

        #region Event handling

        private void handleMouseDown(object sender, MouseEventArgs e)
        {
            // With nothing to scroll, the bar ignores clicks.
            if (!sliderVisible)
                return;

            int mouseXorY = orientation == Orientation.Horizontal ? e.X : e.Y;
            // Both buttons are given the same size, so subtracting one button's length moves the
            // coordinate into the track's space.
            if (showScrollButtons)
                mouseXorY -= orientation == Orientation.Horizontal ? increaseButton.Width : increaseButton.Height;

            // A press inside the slider starts a drag and cancels any auto-scroll still running.
            if (mouseXorY >= sliderLeftOrTop && (mouseXorY < (sliderLeftOrTop + sliderWidthOrHeight)))
            {
                dragStartXorY = mouseXorY - sliderLeftOrTop;
                dragging = true;
                this.Invalidate();
                // We are dragging now, so cancel auto scroll
                scrollingToMouseCoord = null;
                stopScrollTimer();
            }
            else if (mouseXorY > (sliderLeftOrTop + sliderWidthOrHeight)) // Handle clicking outside - the direction depends on orientation and the name of the event is sensible for the horizontal case
            {
                // The args carry +largeStep; a subscriber that sets Handled to true stops both the
                // step and the auto-scroll below.
                HandleableEventArgs<double> args = new HandleableEventArgs<double>(largeStep);
                if (OnLargeStepRequested != null)
                    OnLargeStepRequested(this, args);
                if (!args.Handled)
                {
                    // Increment
                    this.Value += inverseDirection ? -largeStep : largeStep;
                    // The timer keeps stepping toward the click point until the slider covers it,
                    // so holding the mouse pages the slider up to the pointer.
                    scrollingToMouseCoord = mouseXorY;
                    // When the scroll button is first held down, it auto-scrolls more slowly than once it's established that 
                    // the user wants to scroll to a specific position
                    startScrollTimer(400);
                }
            }
            else if (mouseXorY < sliderLeftOrTop) // Handle clicking outside - the direction depends on orientation and the name of the event is sensible for the horizontal case
            {
                // The args carry -largeStep for a press before the slider.
                HandleableEventArgs<double> args = new HandleableEventArgs<double>(-largeStep);
                if (OnLargeStepRequested != null)
                    OnLargeStepRequested(this, args);
                if (!args.Handled)
                {
                    // Decrement
                    this.Value -= inverseDirection ? -largeStep : largeStep;
                    scrollingToMouseCoord = mouseXorY;
                    // When the scroll button is first held down, it auto-scrolls more slowly than once it's established that
                    // the user wants to scroll to a specific position
                    startScrollTimer(400);
                }
            }
        }
        
        private void stopScrollTimer()
        {
            scrollTimer.Stop();
        }
        
        /// <summary>
        /// The interval is set before each start, so the same timer serves both the 400 ms first
        /// delay and the 40 ms repeats.
        /// </summary>
        private void startScrollTimer(int durationMillis)
        {
            scrollTimer.Interval = durationMillis;
            scrollTimer.Start();
        }

        /// <summary>
        /// Compares the target with the slider's current span on each tick. Outside it, the slider
        /// moves one SmallStep toward the target and the timer re-arms at 40 ms. One step is
        /// SmallStep × (track length − slider length) pixels, for example 0.001 × 540 ≈ 0.5 px with
        /// the defaults. Inside it, the target is cleared and, with no re-arm, the repeats stop.
        /// </summary>
        private void handleScrollTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (scrollingToMouseCoord.HasValue)
            {
                int mouseCoord = scrollingToMouseCoord.Value;

                // Subtracting the signed step moves the slider toward lower coordinates in both
                // directions, because InverseDirection flips the sign.
                if (mouseCoord < sliderLeftOrTop)
                {
                    // Moving the slider will cause it to scroll to reach the coord
                    this.Value -= inverseDirection ? -smallStep : smallStep;

                    // after the initial delay, we scroll continuously quickly
                    startScrollTimer(40);
                }
                else if (mouseCoord > (sliderLeftOrTop + sliderWidthOrHeight))
                {
                    this.Value += inverseDirection ? -smallStep : smallStep;

                    // after the initial delay, we scroll continuously quickly
                    startScrollTimer(40);
                }
                else
                    scrollingToMouseCoord = null;
            }
        }

        /// <summary>
        /// Converts the pointer to track space exactly as handleMouseDown does, so dragStartXorY
        /// and sliderLeftOrTop share one origin.
        /// </summary>
        private void handleMouseMove(object sender, MouseEventArgs e)
        {
            int mouseXorY = orientation == Orientation.Horizontal ? e.X : e.Y;
            if (showScrollButtons)
                mouseXorY -= orientation == Orientation.Horizontal ? increaseButton.Width : increaseButton.Height;
            
            if (dragging)
            {
                // The slider's near edge follows the pointer less the grab offset, clamped to [0,
                // track − slider]. With a 600 px track and a 60 px slider, an edge at 270 gives
                // 270 / 540 = 0.5, or 0.5 again when inverted.
                int barArea = orientation == Orientation.Horizontal ? InnerRectangle.Width : InnerRectangle.Height;
                sliderLeftOrTop = mouseXorY - dragStartXorY;
                if (sliderLeftOrTop < 0)
                    sliderLeftOrTop = 0;
                else if (sliderLeftOrTop > barArea - sliderWidthOrHeight)
                    sliderLeftOrTop = barArea - sliderWidthOrHeight;

                double value = sliderLeftOrTop / ((double)barArea - sliderWidthOrHeight);
                // The Value setter recomputes sliderLeftOrTop from the value, truncating it to
                // whole pixels, and repaints.
                this.Value = inverseDirection ? 1-value : value;
            }
            else
            {
                if (scrollingToMouseCoord.HasValue)
                {
                    // Move the target of the scroll to follow the mouse (if auto-scrolling is in progress)
                    scrollingToMouseCoord = mouseXorY;
                }
            }
        }

        /// <summary>
        /// Also attached to both buttons' MouseUp, so releasing over a button ends the
        /// hold-to-scroll it began.
        /// </summary>
        private void handleMouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
            scrollingToMouseCoord = null;
            stopScrollTimer();
            this.Invalidate();
        }

        private void handlePaint(object sender, PaintEventArgs e)
        {
            paintBackground(e.Graphics);

            // The background is drawn even when the slider is hidden or the control is disabled.
            if (sliderVisible && Enabled)
                paintSlider(e.Graphics);
        }

        private void handleSizeChanged(object sender, EventArgs e)
        {
            // The buttons are placed first because InnerRectangle, which updateSlider reads,
            // depends on their sizes when they are shown.
            updateButtonPositionsAndGlyphs();
            updateSlider();
        }
        #endregion

        #region Update values

        /// <summary>
        /// Recomputes slider pixels from the fractions. With a 600 px track, proportion 0.1 gives
        /// 60 px, while 0.01 gives 6 px and is raised to 20. Value 0.5 then gives (int)(0.5 × (600
        /// − 60)) = 270 as the offset. Inverted, it is measured from (1 − value).
        /// </summary>
        private void updateSlider()
        {
            if (sliderProportion < 1)
            {
                // Only draw the slider handle if there is actually something to scroll
                this.sliderVisible = true;
                int barAreaWidthOrHeight = orientation == Orientation.Horizontal ? InnerRectangle.Width : InnerRectangle.Height;

                double sliderWidthOrHeightDouble = sliderProportion * barAreaWidthOrHeight;
                this.sliderWidthOrHeight = (int)System.Math.Max(sliderWidthOrHeightDouble, 20);
                var normalisedValue = inverseDirection ? (1.0-currentValue) : currentValue;
                this.sliderLeftOrTop = (int)(normalisedValue * (barAreaWidthOrHeight - sliderWidthOrHeight));
            }
            else
            {
                this.sliderVisible = false;
            }

            // The end buttons are disabled together with the slider, so they can't scroll when
            // nothing is hidden.
            this.increaseButton.Enabled = sliderVisible;
            this.decreaseButton.Enabled = sliderVisible;

            // Refresh repaints at once rather than waiting, so drags and timer steps show
            // immediately.
            this.Refresh();
        }
        #endregion

        #region Paint

        /// <summary>
        /// The track the slider moves in, between the buttons when they are shown. At 704x56 with
        /// 37 px buttons, the horizontal track is (38, 1, 629, 55).
        /// </summary>
        private Rectangle InnerRectangle
        {
            get
            {
                if (orientation == Orientation.Horizontal)
                {
                    if (showScrollButtons)
                        return new Rectangle(decreaseButton.Width + 1, 1, Width - decreaseButton.Width - increaseButton.Width - 1, Height-1);
                    return new Rectangle(1, 1, Width - 1, Height - 1);
                }

                if (showScrollButtons)
                    return new Rectangle(1, decreaseButton.Height + 1, Width - 2, Height - decreaseButton.Height - increaseButton.Height - 2);
                return new Rectangle(1, 1, Width - 2, Height - 2);
            }
        }

        private void paintSlider(Graphics g)
        {
            bool horizontal = orientation == Orientation.Horizontal;

            if (barSkin == null)
            {
                RectangleF fullRect;
                if (horizontal)
                {
                    // The slider spans the bar's thickness less 2 px on each side; the face is
                    // inset 1 px inside the border, and dragging selects its pressed look.
                    fullRect = new RectangleF(InnerRectangle.Left + sliderLeftOrTop, 2, sliderWidthOrHeight, Height - 4);
                    fullRect.Width--;
                    fullRect.Height--;
                    var drawableRect = new RectangleF(fullRect.Left+1, fullRect.Top+1, fullRect.Width-1, fullRect.Height-1);
                    ControlUtils.DrawButtonFace(g, drawableRect, horizontal, dragging);
                }
                else
                {
                    fullRect = new RectangleF(1, InnerRectangle.Top + sliderLeftOrTop, Width - 2, sliderWidthOrHeight);
                    fullRect.Width--;
                    fullRect.Height--;
                    var drawableRect = new RectangleF(fullRect.Left+1, fullRect.Top+1, fullRect.Width-1, fullRect.Height-1);
                    ControlUtils.DrawButtonFace(g, drawableRect, horizontal, dragging);
                }

                ControlUtils.DrawButtonBorder(g, fullRect);

                drawTactileGrips(g);
            }
            else
            {
                // A skinned slider is painted with PaintDownTo while dragged and PaintUpTo
                // otherwise, inset 3 px on each side.
                if (dragging)
                {
                    if (horizontal)
                        barSkin.PaintDownTo(g, InnerRectangle.Left + sliderLeftOrTop, 3, sliderWidthOrHeight, Height - 2 * 3);
                    else
                        barSkin.PaintDownTo(g, 3, InnerRectangle.Top + sliderLeftOrTop, Width - 2 * 3, sliderWidthOrHeight);
                }
                else
                {
                    if (horizontal)
                        barSkin.PaintUpTo(g, InnerRectangle.Left + sliderLeftOrTop, 3, sliderWidthOrHeight, Height - 2 * 3);
                    else
                        barSkin.PaintUpTo(g, 3, InnerRectangle.Top + sliderLeftOrTop, Width - 2 * 3, sliderWidthOrHeight);
                }
            }
        }

        private void drawTactileGrips(Graphics g)
        {
            bool horizontal = orientation == Orientation.Horizontal;
            // at is the slider's centre in client coordinates; the button length is added back
            // because sliderLeftOrTop is measured from the track.
            int at = sliderLeftOrTop + this.sliderWidthOrHeight / 2;
            if (showScrollButtons)
                at = at + (orientation == Orientation.Horizontal ? increaseButton.Width : increaseButton.Height);
            int offFrom = 6;
            // Grip lines stop 6 px short of each side of the bar.
            int offTo = (horizontal ? this.Height : this.Width) - 6 - 1;

            if (horizontal)
            {
                g.DrawLine(darkerBluePen, at, offFrom, at, offTo);
                g.DrawLine(lightestBluePen, at+1, offFrom, at+1, offTo);

                g.DrawLine(darkerBluePen, at-4, offFrom+1, at-4, offTo-1);
                g.DrawLine(lightestBluePen, at-3, offFrom+1, at-3, offTo-1);

                g.DrawLine(darkerBluePen, at+4, offFrom+1, at+4, offTo-1);
                g.DrawLine(lightestBluePen, at+5, offFrom+1, at+5, offTo-1);
            }
            else
            {
                g.DrawLine(darkerBluePen, offFrom, at, offTo, at);
                g.DrawLine(lightestBluePen, offFrom, at+1, offTo, at+1);

                g.DrawLine(darkerBluePen, offFrom+1, at-4, offTo-1, at-4);
                g.DrawLine(lightestBluePen, offFrom+1, at-3, offTo-1, at-3);

                g.DrawLine(darkerBluePen, offFrom+1, at+4, offTo-1, at+4);
                g.DrawLine(lightestBluePen, offFrom+1, at+5, offTo-1, at+5);
            }
        }

        private void paintBackground(Graphics g)
        {
            // The gradient covers the whole client area, including the parts under the buttons.
            RectangleF fullRect = (RectangleF)this.ClientRectangle;
            bool horizonal = orientation == Orientation.Horizontal;
            
            ControlUtils.DrawGradient(g, fullRect, backColorDark, backColorLight, horizonal);

            // Draw a thin dark edge along the bottom or right
            if (horizonal)
                g.DrawLine(new Pen(backColorDark), fullRect.Left, fullRect.Bottom - 1, fullRect.Right, fullRect.Bottom - 1);
            else
                g.DrawLine(new Pen(backColorDark), fullRect.Right - 1, fullRect.Top, fullRect.Right - 1, fullRect.Bottom - 1);
        }
        #endregion
    }

    /// <summary>
    /// Event data with a value and a Handled flag; a subscriber sets Handled to true to stop the
    /// sender's default action, as in handleMouseDown.
    /// </summary>
    public class HandleableEventArgs<T> : EventArgs
    {
        private T value;
        private bool handled;

        public HandleableEventArgs(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get { return value; }
            set
            {
                this.value = value;
            }
        }

        public bool Handled
        {
            get { return handled; }
            set
            {
                this.handled = value;
            }
        }
    }
}
