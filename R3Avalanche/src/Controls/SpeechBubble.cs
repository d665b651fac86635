/*
 * Shows a borderless bubble window whose outline and pointing arrow are drawn into a
 * per-pixel-alpha bitmap, while the actual content lives in a separate inner form placed over the
 * bubble's interior. A content provider supplies the content control and its size. Size changes
 * resize the outer form with a 0.4-second ease-in-ease-out animation driven by a one-shot timer,
 * and every bounds or location change moves the inner form to match. Activation changes on either
 * window start a 50 ms check that compares the active window with both forms and raises this
 * class's own Activated and Deactivate events. When hosted in the Forms Designer most of this is
 * skipped.
 */
using R3.Avalanche.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

namespace R3.Avalanche.Controls
{
    public class SpeechBubble : Form
    {
        public SpeechBubble()
        {
      this.InitializeComponent();
            arrowX = 50;
            // The skin border widths match the default surround padding, so the bubble frame and
            // the inner form's inset agree.
            bubbleSkin = new Skin(ControlsResources.SpeechBubble, 9, 28, 16, 17);
            arrowImageTop = ControlsResources.SpeechBubbleArrowTop;
            arrowImageTopLeft = ControlsResources.SpeechBubbleArrowTopLeft;
            arrowImageTopRight = ControlsResources.SpeechBubbleArrowTopRight;
      // In the designer neither timer is created, which is why the timer paths also check
      // IsHostedInFormsDesigner.
      if (ControlUtils.IsHostedInFormsDesigner)
        return;
      activeWindowCheckTimer = new Timer(50.0);
            // Both timers are one-shot and synchronised to this form, so their Elapsed handlers
            // run on the form's thread and restart themselves as needed.
            activeWindowCheckTimer.SynchronizingObject = this;
      activeWindowCheckTimer.AutoReset = false;
      activeWindowCheckTimer.Elapsed += handleActiveWindowCheckTimerElapsed;
      sizeAnimationTimer = new Timer(20.0);
            sizeAnimationTimer.SynchronizingObject = this;
      sizeAnimationTimer.AutoReset = false;
      sizeAnimationTimer.Elapsed += handleSizeAnimationTimerElapsed;
    }

    /// <summary>
    /// These hide Form's events. They are raised only by the timer check, so moving focus between
    /// the outer and inner form does not fire them.
    /// </summary>
    public new event EventHandler Activated;

    public new event EventHandler Deactivate;

    /// <summary>
    /// The padding serves both as the skin's border widths and as the surround that insets the
    /// inner form. Nothing is redrawn or moved here.
    /// </summary>
    public void SetSkin(Image bubbleSkinImage, Padding outerPadding, Image arrowImageTop, Image arrowImageTopLeft, Image arrowImageTopRight)
    {
      this.bubbleSkin.MainImage = bubbleSkinImage;
      this.bubbleSkin.LeftBorder = outerPadding.Left;
      this.bubbleSkin.TopBorder = outerPadding.Top;
      this.bubbleSkin.RightBorder = outerPadding.Right;
      this.bubbleSkin.BottomBorder = outerPadding.Bottom;
      this.surround = outerPadding;
      this.arrowImageTop = arrowImageTop;
      this.arrowImageTopLeft = arrowImageTopLeft;
      this.arrowImageTopRight = arrowImageTopRight;
    }

    private void handleActiveWindowCheckTimerElapsed(object sender, ElapsedEventArgs e)
    {
      bool isActive = isEitherFormActive();
      // Fires only on transitions of the combined active state. lastKnownToBeActive starts false.
      if (lastKnownToBeActive && !isActive)
        fireDeactivateEvent();
      else if (!lastKnownToBeActive && isActive)
        fireActivateEvent();
      lastKnownToBeActive = isActive;
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.AutoScaleMode = AutoScaleMode.None;
      this.AutoScaleBaseSize = new Size(5, 13);
      this.Size = new Size(490, 343);
      this.ControlBox = false;
      this.FormBorderStyle = FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = nameof (SpeechBubble);
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.Manual;
      this.Text = "Speech Bubble";
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Get and set the content provider supplying our window with controls and size info
    /// </summary>
    public ISpeechBubbleContentProvider ContentProvider
    {
      get
      {
        return this.contentProvider;
      }
      set
      {
        // The provider can be set once: a second non-null value throws, and null is ignored.
        // Setting it pulls ContentControl at once, which builds the inner form.
        if (ControlUtils.IsHostedInFormsDesigner)
          return;
        if (this.contentProvider != null)
          throw new NotImplementedException("Changing the provider after setting it for the first time is not yet supported");
        if (value == null)
          return;
        this.contentProvider = value;
        this.contentProvider.OnContentControlChanged += new EventHandler(this.handleContentControlChanged);
        this.contentProvider.OnContentSizeChanged += new EventHandler(this.handleContentSizeChanged);
        this.contentControlInternal = this.contentProvider.ContentControl;
      }
    }

    private void handleContentControlChanged(object sender, EventArgs e)
    {
      if (ControlUtils.IsHostedInFormsDesigner)
        return;
      this.contentControlInternal = this.contentProvider.ContentControl;
    }

    private void handleContentSizeChanged(object sender, EventArgs e)
    {
      if (ControlUtils.IsHostedInFormsDesigner)
        return;
      this.targetContentSize = this.contentProvider.ContentSize;
      this.performSizeAnimationCheck(false);
    }

    /// <summary>
    /// Ignores the control it already holds and detaches the previous one. CreateControl ensures
    /// this window exists before the inner form is built once at the interior bounds. The first
    /// content snaps to size instead of animating, and is shown at once if the bubble is already
    /// visible.
    /// </summary>
    private Control contentControlInternal
    {
      set
      {
        if (ControlUtils.IsHostedInFormsDesigner)
          return;
        bool firstContent = this.contentControl == null;
        if (value == this.contentControl)
          return;
        if (this.contentControl != null)
          this.contentControl.Parent = null;
        this.contentControl = value;
        this.CreateControl();
        if (this.innerForm == null)
        {
          this.innerForm = new SpeechBubbleInnerForm(this.calculateInnerFormBounds());
                    this.innerForm.Name = "innerForm";
                    this.innerForm.Activated += handleEitherFormActivatedOrDeactivated;
                    this.innerForm.Deactivate += handleEitherFormActivatedOrDeactivated;
                    this.innerForm.CreateControl();
                    WindowsUtils.MoveWindow(this.innerForm, this.calculateInnerFormBounds());
        }
        this.contentControl.Parent = this.innerForm;
        this.contentControl.Location = Point.Empty;
        this.targetContentSize = this.contentProvider.ContentSize;
        this.performSizeAnimationCheck(firstContent);
        if (firstContent && this.Visible)
          this.setContentsVisible(true);
      }
    }

    /// <summary>
    /// With firstContent the size is applied directly. Otherwise, unless the size already matches,
    /// the animation restarts from the current content size and the current time.
    /// </summary>
    private void performSizeAnimationCheck(bool firstContent)
    {
      Size size = this.calculateSizeWithBubbleSurround(this.targetContentSize);
      if (firstContent)
      {
        this.SetBoundsCore(this.Left, this.Top, size.Width, size.Height, BoundsSpecified.Size);
      }
      else
      {
        Size boundsCore = size;
        if (this.Size == boundsCore)
          return;
        this.animateStartContentSize = this.calculateSizeWithoutBubbleSurround(this.Size);
        this.animateStartTime = DateTime.UtcNow;
        this.sizeAnimationTimer.Start();
      }
    }

    /// <summary>
    /// Each tick stops once the size matches the target. Progress is elapsed time over 0.4 seconds,
    /// clipped to [0, 1], so 0.2 seconds gives 0.5 on the eased curve. The bitmap is rebuilt every
    /// tick, and the timer is re-armed until progress reaches 1.
    /// </summary>
    private void handleSizeAnimationTimerElapsed(object sender, ElapsedEventArgs e)
    {
      Size targetSize = this.calculateSizeWithBubbleSurround(this.targetContentSize);
      if (!(this.Size != targetSize))
        return;
      Size startSize = this.calculateSizeWithBubbleSurround(this.animateStartContentSize);
      Size endSize = this.calculateSizeWithBubbleSurround(this.targetContentSize);
      double progress = MathUtils.ClipToRange((DateTime.UtcNow - this.animateStartTime).TotalSeconds / (double)this.animationDurationSeconds, 0.0, 1.0);
      Size newSize = new Size((int)Utilities.InterpolateEaseInEaseOut(startSize.Width, endSize.Width, progress), (int)Utilities.InterpolateEaseInEaseOut(startSize.Height, endSize.Height, progress));
      this.SetBoundsCore(this.Left, this.Top, newSize.Width, newSize.Height, BoundsSpecified.Size);
      this.updateSpeechBubbleImage();
      if (progress >= 1.0)
        return;
      this.sizeAnimationTimer.Start();
    }

    private Size calculateSizeWithBubbleSurround(Size contentSize)
    {
      // Content of 200x100 with surround (9, 28, 16, 17) gives 225x145.
      return new Size(contentSize.Width + this.surround.Left + this.surround.Right, contentSize.Height + this.surround.Top + this.surround.Bottom);
    }

    private Size calculateSizeWithoutBubbleSurround(Size formSize)
    {
      return new Size(formSize.Width - this.surround.Left - this.surround.Right, formSize.Height - this.surround.Top - this.surround.Bottom);
    }

    /// <summary>
    /// Activation changes on either form only schedule a check 50 ms later, once activation between
    /// the two windows has settled.
    /// </summary>
    private void handleEitherFormActivatedOrDeactivated(object sender, EventArgs e)
    {
      if (ControlUtils.IsHostedInFormsDesigner)
        return;
      this.activeWindowCheckTimer.Start();
    }

    private void fireDeactivateEvent()
    {
      if (this.Deactivate == null)
        return;
      this.Deactivate(this, null);
    }

    private void fireActivateEvent()
    {
      if (this.Activated == null)
        return;
      this.Activated(this, null);
    }

    private bool isEitherFormActive()
    {
      // False before the inner form exists. Otherwise true when the active window is this form or
      // the inner form.
      if (this.innerForm == null)
        return false;
      IntPtr activeWindowHandle = SpeechBubble.GetActiveWindowHandle();
      if (!(activeWindowHandle == this.Handle))
        return activeWindowHandle == this.innerForm.Handle;
      return true;
    }

    [DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
    private static extern int GetActiveWindow();

    public static IntPtr GetActiveWindowHandle()
    {
      return (IntPtr) SpeechBubble.GetActiveWindow();
    }

    /// <summary>
    /// The content control is detached first, so it is not disposed together with the inner form.
    /// Handlers are removed before the timers and inner form are disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.contentControl != null)
          this.contentControl.Parent = null;
        if (this.contentProvider != null)
        {
          this.contentProvider.OnContentControlChanged -= new EventHandler(this.handleContentControlChanged);
          this.contentProvider.OnContentSizeChanged -= new EventHandler(this.handleContentSizeChanged);
        }
        if (this.bitmap != null)
        {
          this.bitmap.Dispose();
          this.bitmap = null;
        }
        if (this.innerForm != null)
        {
                    this.innerForm.Activated -= handleEitherFormActivatedOrDeactivated;
                    this.innerForm.Deactivate -= handleEitherFormActivatedOrDeactivated;
          this.innerForm.Close();
          this.innerForm.Dispose();
          this.innerForm = null;
        }
        if (this.activeWindowCheckTimer != null)
        {
          this.activeWindowCheckTimer.Elapsed -= new ElapsedEventHandler(this.handleActiveWindowCheckTimerElapsed);
          this.activeWindowCheckTimer.Dispose();
          this.activeWindowCheckTimer = null;
        }
        if (this.sizeAnimationTimer != null)
        {
          this.sizeAnimationTimer.Elapsed -= new ElapsedEventHandler(this.handleSizeAnimationTimerElapsed);
          this.sizeAnimationTimer.Dispose();
          this.sizeAnimationTimer = null;
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Does nothing until a content control has been set, since innerForm exists only from then.
    /// </summary>
    private void setContentsVisible(bool visible)
    {
      if (ControlUtils.IsHostedInFormsDesigner || this.innerForm == null)
        return;
      if (visible)
      {
        this.updateSpeechBubbleImage();
        this.updateInnerFormLocation();
        this.innerForm.Show();
        this.bringWindowsToFrontWithInnerFormOnTop();
      }
      else
        this.innerForm.Visible = false;
    }

    /// <summary>
    /// Every bounds change, including each animation tick, moves the inner form to the new
    /// interior.
    /// </summary>
    protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
    {
      base.SetBoundsCore(x, y, width, height, specified);
      if (ControlUtils.IsHostedInFormsDesigner)
        return;
      this.updateInnerFormLocation();
    }

    protected override void OnLocationChanged(EventArgs e)
    {
      base.OnLocationChanged(e);
      if (ControlUtils.IsHostedInFormsDesigner)
        return;
      this.updateInnerFormLocation();
      if (this.innerForm == null || !this.Visible)
        return;
      this.bringWindowsToFrontWithInnerFormOnTop();
    }

    private void updateInnerFormLocation()
    {
      if (ControlUtils.IsHostedInFormsDesigner || this.innerForm == null)
        return;
            WindowsUtils.MoveWindow(this.innerForm, this.calculateInnerFormBounds());
    }

    /// <summary>
    /// Activating the bubble hands activation on to the inner form, which holds the content.
    /// </summary>
    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);
      if (ControlUtils.IsHostedInFormsDesigner || this.innerForm == null)
        return;
      this.updateInnerFormLocation();
      this.bringWindowsToFrontWithInnerFormOnTop();
      this.innerForm.Activate();
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int ArrowX
    {
      get
      {
        return this.arrowX;
      }
      set
      {
        if (ControlUtils.IsHostedInFormsDesigner)
          return;
        int margin = 2;
        // Keeps the arrow at least 2 pixels inside the form. With Width 225, a value of 300
        // becomes 223.
        this.arrowX = Math.Min(Math.Max(margin, value), this.Width - margin);
        this.updateSpeechBubbleImage();
      }
    }

    private void updateSpeechBubbleImage()
    {
      if (ControlUtils.IsHostedInFormsDesigner)
        return;
      // The bitmap is reallocated only when the form size changes.
      if (this.bitmap == null || this.bitmap.Width != this.Width || this.bitmap.Height != this.Height)
      {
        if (this.bitmap != null)
          this.bitmap.Dispose();
        this.bitmap = new Bitmap(this.Width, this.Height);
      }
      Graphics graphics = Graphics.FromImage(this.bitmap);
      graphics.Clear(Color.Transparent);
      this.bubbleSkin.PaintTo(graphics, 0, 0, this.Width, this.Height);
      // The arrow is drawn only when arrowX lies within the interior. Within half a top-arrow
      // width of the left surround the left variant is used, shifted by -3. Near the right the
      // right variant is used, right-aligned and shifted by +9. Otherwise the top arrow is
      // centred. With surround.Left 9 and a 30-pixel top arrow, arrowX below 24 uses the left
      // image.
      if (this.arrowX >= this.surround.Left && this.arrowX <= this.Width - this.surround.Right - 2)
      {
        if (this.arrowX < this.surround.Left + this.arrowImageTop.Width / 2)
        {
          int xOffset = -3;
          Image arrowImageTopLeft = this.arrowImageTopLeft;
          graphics.DrawImage(arrowImageTopLeft, this.arrowX + xOffset, 0, arrowImageTopLeft.Width, arrowImageTopLeft.Height);
        }
        else if (this.arrowX > this.Width - this.surround.Right - this.arrowImageTop.Width / 2)
        {
          int xOffset = 9;
          Image arrowImageTopRight = this.arrowImageTopRight;
          graphics.DrawImage(arrowImageTopRight, this.arrowX - arrowImageTopRight.Width + xOffset, 0, arrowImageTopRight.Width, arrowImageTopRight.Height);
        }
        else
        {
          int xOffset = 0;
          Image arrowImageTop = this.arrowImageTop;
          graphics.DrawImage(arrowImageTop, this.arrowX - arrowImageTop.Width / 2 + xOffset, 0, arrowImageTop.Width, arrowImageTop.Height);
        }
      }
      graphics.Dispose();
      this.SelectBitmap(this.bitmap);
    }

    /// <summary>
    /// Hides Form.Close. It closes the inner form first so it does not outlive the bubble.
    /// </summary>
    public void Close()
    {
      if (this.innerForm != null)
        this.innerForm.Close();
      base.Close();
    }

    /// <summary>
    /// Ignored while disposing. Showing with content places the inner form at its bounds first,
    /// then shows this form, then restores the stacking order; without content it shows this form.
    /// </summary>
    protected override void SetVisibleCore(bool visible)
    {
      if (ControlUtils.IsHostedInFormsDesigner)
      {
        base.SetVisibleCore(visible);
      }
      else
      {
        // Any show or hide during or after disposal is dropped.
        if (this.Disposing || this.IsDisposed)
          return;
        if (visible && this.innerForm != null)
        {
                    WindowsUtils.ShowWindowAndBringToFrontWithoutStealingFocus(this.innerForm, this.calculateInnerFormBounds());
          this.updateInnerFormLocation();
          base.SetVisibleCore(true);
          this.innerForm.Visible = true;
          this.bringWindowsToFrontWithInnerFormOnTop();
        }
        else
          base.SetVisibleCore(visible);
        this.setContentsVisible(visible);
      }
    }

    /// <summary>
    /// Returns screen coordinates. A form at (100, 200) of size 225x145 gives (109, 228, 200, 100).
    /// </summary>
    private Rectangle calculateInnerFormBounds()
    {
      Size sizeWithoutBubbleSurround = this.calculateSizeWithoutBubbleSurround(this.Size);
      return new Rectangle(this.Left + this.surround.Left, this.Top + this.surround.Top, sizeWithoutBubbleSurround.Width, sizeWithoutBubbleSurround.Height);
    }

    /// <summary>
    /// Hides Form.Show. It only positions and shows the inner form through setContentsVisible, and
    /// does not call base SetVisibleCore.
    /// </summary>
    public void Show()
    {
      this.updateInnerFormLocation();
      this.setContentsVisible(true);
    }

    /// <summary>
    /// Order matters: the inner form comes forward first, the bubble is shown, and then the bubble
    /// is placed just behind the inner form so the content stays above the bubble image.
    /// </summary>
    private void bringWindowsToFrontWithInnerFormOnTop()
    {
            WindowsUtils.ShowWindowAndBringToFrontWithoutStealingFocus(this.innerForm);
            WindowsUtils.ShowWindowWithoutStealingFocus(this);
            WindowsUtils.BringForwardsToBeJustBehind(this, this.innerForm);
    }

    /// <summary>
    /// Uses the bitmap's alpha channel with UpdateLayeredWindow at the form's current Left and Top.
    /// A source constant alpha of 255 leaves the per-pixel alpha unscaled. The finally block
    /// reselects the previous object and deletes the HBITMAP, the memory DC and the screen DC on
    /// every path.
    /// </summary>
    public void SelectBitmap(Bitmap bitmap)
    {
      if (ControlUtils.IsHostedInFormsDesigner)
        return;
      if (bitmap.PixelFormat != PixelFormat.Format32bppArgb)
        throw new ApplicationException("The bitmap must be 32bpp with alpha-channel.");
      IntPtr screenDc = APIHelp.GetDC(IntPtr.Zero);
      IntPtr hdc = APIHelp.CreateCompatibleDC(screenDc);
      IntPtr hBitmap = IntPtr.Zero;
      IntPtr hObject = IntPtr.Zero;
      try
      {
        hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
        hObject = APIHelp.SelectObject(hdc, hBitmap);
        APIHelp.Size size = new APIHelp.Size(bitmap.Width, bitmap.Height);
        APIHelp.Point pointSource = new APIHelp.Point(0, 0);
        APIHelp.Point topPos = new APIHelp.Point(this.Left, this.Top);
        APIHelp.BLENDFUNCTION blend = new APIHelp.BLENDFUNCTION();
                blend.BlendOp = 0 /*AC_SRC_OVER*/;
                blend.BlendFlags = 0;
                blend.SourceConstantAlpha = 255;
                blend.AlphaFormat = 1 /*AC_SRC_ALPHA*/;
        APIHelp.UpdateLayeredWindow(this.Handle, screenDc, ref topPos, ref size, hdc, ref pointSource, 0U, ref blend, 2U);
      }
      finally
      {
        APIHelp.ReleaseDC(IntPtr.Zero, screenDc);
        if (hBitmap != IntPtr.Zero)
        {
          APIHelp.SelectObject(hdc, hObject);
          APIHelp.DeleteObject(hBitmap);
        }
        APIHelp.DeleteDC(hdc);
      }
    }

    protected override CreateParams CreateParams
    {
      get
      {
        if (ControlUtils.IsHostedInFormsDesigner)
          return base.CreateParams;
        // Outside the designer, replaces the window style, adds an extended style bit, and creates
        // the window at the form's current Left and Top.
        CreateParams createParams = base.CreateParams;
        createParams.ExStyle = createParams.ExStyle | 524288;
        createParams.Style = int.MinValue;
        createParams.Style = createParams.Style & -268435457;
        createParams.X = this.Left;
        createParams.Y = this.Top;
        return createParams;
      }
    }

    protected override void WndProc(ref Message message)
    {
      // With SupportsWindowDrag on, message 132 is answered directly with result 2 and never
      // reaches the base handler. All other messages, and all messages when drag is off, go to the
      // base handler.
      if (this.supportsWindowDrag && message.Msg == 132)
      {
        message.Result = (IntPtr) 2;
      }
      else
      {
        base.WndProc(ref message);
      }
    }

    /// <summary>
    /// Set this to true in order to permit the user to drag the speech bubble around.
    /// Default: false.  Note this feature interferes with some content controls that handle
    /// mouse events, e.g. GraphPool, which is why we've made it optional.
    /// </summary>
    public bool SupportsWindowDrag
    {
      get
      {
        return this.supportsWindowDrag;
      }
      set
      {
        this.supportsWindowDrag = value;
      }
    }

    /// <summary>
    /// Returns true iff this is being seen by the Forms Designer
    /// </summary>
    public static bool IsHostedInFormsDesigner
    {
      get
      {
        return LicenseManager.UsageMode == LicenseUsageMode.Designtime;
      }
    }

    /// <summary>
    /// Showing the bubble does not take focus away from the active window.
    /// </summary>
    protected override bool ShowWithoutActivation
    {
      get
      {
        return true;
      }
    }

    private Image arrowImageTop;
    private Image arrowImageTopLeft;
    private Image arrowImageTopRight;
    private Bitmap bitmap;
    private bool supportsWindowDrag;
    private Form innerForm;
    private System.Drawing.Size targetContentSize;
    private System.Drawing.Size animateStartContentSize;
    private DateTime animateStartTime;
    /// <summary>
    /// The space between the form edge and the inner form. Its default matches the skin borders set
    /// in the constructor.
    /// </summary>
    private Padding surround = new Padding(9, 28, 16, 17);
    private ISpeechBubbleContentProvider contentProvider;
    private Control contentControl;
    /// <summary>
    /// The arrow's x within the form, in the [2, Width - 2] range that ArrowX enforces.
    /// </summary>
    private int arrowX;
    private Skin bubbleSkin;
    /// <summary>
    /// Used as the divisor for animation progress in handleSizeAnimationTimerElapsed.
    /// </summary>
    private float animationDurationSeconds = 0.4f;
    public Timer activeWindowCheckTimer;
    public Timer sizeAnimationTimer;
    private bool lastKnownToBeActive;
  }
}
