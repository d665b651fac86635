/*
 * Spins an image about the control's centre, taking the angle from the system tick count so that
 * one full turn lasts RotatePeriod seconds. A one-shot 50 ms timer drives the animation. Each
 * Elapsed repaints the control and restarts the timer while the control is visible and has a
 * parent, and each paint also restarts it when AutoAnimate is set. Because the angle comes from
 * the clock, a late tick skips ahead rather than slowing the spin.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Timers;
using System.Windows.Forms;
using R3.Avalanche.Utils;
using Timer=System.Timers.Timer;

namespace R3.Avalanche.Controls {
  /// <summary>
  /// Allows you to specify an image that is rotated rapidly on the control. 
  /// The rotation rate indicates the time it takes to do a full 
  /// rotation.
  /// </summary>
  public class ImageSpinner : Control {
    public ImageSpinner() {
      this.SetStyle(
        ControlStyles.UserPaint |
        ControlStyles.ResizeRedraw |
        ControlStyles.Selectable |
        ControlStyles.SupportsTransparentBackColor |
        ControlStyles.AllPaintingInWmPaint|
        ControlStyles.OptimizedDoubleBuffer, true
      );
      rotatePeriod = 1.0;
      autoAnimate = true;
      animationTimer = new Timer(50);
      animationTimer.AutoReset = false;
      // SynchronizingObject makes Elapsed run on the control's UI thread, where Refresh and the
      // Parent and Visible checks are allowed.
      animationTimer.SynchronizingObject = this;
      animationTimer.Elapsed += new ElapsedEventHandler(handleAnimationTimerElapsed);
    }

    private void handleAnimationTimerElapsed(object sender, ElapsedEventArgs e) {
      // Refresh paints synchronously, so OnPaint has already run before the restart check below.
      Refresh();
      if (!IsDisposed && !Disposing && Parent != null && Visible) {
        animationTimer.Start();
      }
    }

    protected override void Dispose(bool disposing) {
      if (animationTimer != null) {
        animationTimer.Elapsed -= handleAnimationTimerElapsed;
        animationTimer = null;
      }
      base.Dispose(disposing);
    }

    protected override void OnPaint(PaintEventArgs e) {
      e.Graphics.Clear(BackColor);
      PointF backgroundCenter = new PointF(
        this.ClientSize.Width / 2.0f, 
        this.ClientSize.Height / 2.0f
      );
      if (Image != null) {
        // Rotates about the centre by moving the origin there, rotating, and moving it back, then
        // draws the image centred.
        e.Graphics.TranslateTransform(backgroundCenter.X, backgroundCenter.Y);
        // Elapsed milliseconds divided by the period in milliseconds gives turns, and times 360
        // gives degrees. With RotatePeriod 1.0 and a tick count of 2250 this is 810, and modulo
        // 360 gives 90.
        float angle = (float)(Environment.TickCount / (1000.0 * rotatePeriod) * 360 % 360);
        e.Graphics.RotateTransform(angle);
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        
        e.Graphics.TranslateTransform(-backgroundCenter.X, -backgroundCenter.Y);
        e.Graphics.DrawImage(
          Image,
          this.ClientSize.Width / 2.0f - Image.Width / 2.0f, 
          this.ClientSize.Height / 2.0f - Image.Height / 2.0f
        );
        
        e.Graphics.ResetTransform();
      }
      
      startAnimationTimerIfNeeded();
    }
    
    private void startAnimationTimerIfNeeded() {
      if (animationTimer != null) {    
        if (autoAnimate) {
          animationTimer.Start();
        }
      }
    }

    #region Get/Set

    public Image Image {
      get {
        return image;
      }
      set {
        image = value;
        this.Invalidate();
      }
    }

    public double RotatePeriod {
      get {
        return rotatePeriod;
      }
      set {
        // Limited to 0.1 through 100 seconds per turn, so a value of 0 becomes 0.1 and the angle
        // formula never divides by zero.
        rotatePeriod = MathUtils.ClipToRange(value, 0.1, 100);
      }
    }    
    
    public bool AutoAnimate {
      get {
        return autoAnimate;
      }
      set {
        autoAnimate = value;
        startAnimationTimerIfNeeded();
      }
    }

    #endregion
    #region Private Fields

    private Image image;
    private double rotatePeriod;
    private Timer animationTimer;
    private bool autoAnimate;

    #endregion
  }
}
