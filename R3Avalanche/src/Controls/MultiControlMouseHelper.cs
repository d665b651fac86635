using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Timers;
using R3.Avalanche.Types;
using Timer=System.Timers.Timer;

namespace R3.Avalanche.Controls {
  
  /// <summary>
  /// A helper class which aggregates multiple mouseEnter/mouseLeave events for a set
  /// of controls into single events. This handles the case where a control's border is
  /// attached to the outer edge of a container control which is one of the controls managed
  /// by this helper. Since components on the border are considered to be descendents of the
  /// parent control, mouseLeave will not be fired on the parent control when the mouse is over
  /// the border.
  ///
  /// This filtering class filters out those types of mouseLeavesevents and also makes aggregates
  /// mouseEnter events.
  /// </summary>
  public class MultiControlMouseHelper {
    public event EventHandler MouseEnter;
    public event EventHandler MouseLeave;

    #region Private Vars
    private List<Control> controlsToManage;
    private readonly Set<Control> mouseOverControls;
    private Timer checkTimer;
    private bool mouseKnownToBeOver;
    #endregion

    public MultiControlMouseHelper(params Control[] controlsToManage) {
      // Elapsed is marshalled to the first control's thread, so at least one control is required;
      // an empty list throws here.
      checkTimer = new Timer(10) { AutoReset = false, SynchronizingObject = controlsToManage[0] };
      checkTimer.Elapsed += handleCheckTimerElapsed;

      this.controlsToManage = new List<Control>(controlsToManage);
      mouseOverControls = new Set<Control>();
      foreach (Control control in controlsToManage) {
        control.MouseEnter += handleManagedControlMouseEnter;
        control.MouseLeave += handleManagedControlMouseLeave;
      }
    }

    /// <summary>
    /// Only a change from the last reported state raises an event, so leaving one managed control
    /// and entering another before the check produces no events.
    /// </summary>
    private void handleCheckTimerElapsed(object sender, ElapsedEventArgs e) {
      bool mouseOver = mouseOverControls.Count > 0;
      if (!mouseKnownToBeOver && mouseOver) {
        fireMouseEnterEvent();
      } else if (mouseKnownToBeOver && !mouseOver) {
        fireMouseLeaveEvent();
      }
      mouseKnownToBeOver = mouseOver;
    }

    private void fireMouseEnterEvent() {
      if (MouseEnter != null) {
        // Both events are raised with null event args.
        MouseEnter(this, null);
      }
    }

    private void fireMouseLeaveEvent() {
      if (MouseLeave != null) {
        MouseLeave(this, null);
      }
    }

    /// <summary>
    /// Not tied to IDisposable; until this is called, the managed controls' event handlers keep
    /// this helper reachable.
    /// </summary>
    public void Dispose() {
      if (controlsToManage != null) {
        foreach (Control control in controlsToManage) {
          control.MouseEnter -= handleManagedControlMouseEnter;
          control.MouseLeave -= handleManagedControlMouseLeave;
        }
        controlsToManage = null;
      }
      if (checkTimer != null) {
        checkTimer.Elapsed-=handleCheckTimerElapsed;
        checkTimer.Dispose();
        checkTimer = null;
      }
    }

    private void handleManagedControlMouseEnter(object sender, EventArgs e) {
      Control control = (Control)sender;
      mouseOverControls.Include(control);
      // Starts the one-shot check if it is not already running; further changes before it fires
      // are folded into the same check.
      checkTimer.Start();
    }

    private void handleManagedControlMouseLeave(object sender, EventArgs e) {
      Control control = (Control)sender;
      mouseOverControls.Exclude(control);
      checkTimer.Start();
    }
  }
}
