using System.Drawing;
using System.Windows.Forms;

namespace R3.Avalanche.Controls {
  /// <summary>
  /// InvisibleForm is a form that is initialized to a zero-size, but can still show up when the Size of the
  /// form is set explicitly (when the form is given a temporary dialog style, etc.).
  /// </summary>
  public class InvisibleForm : Form {
    public InvisibleForm() {
      this.ShowInTaskbar = false;
      this.ShowIcon = false;
      this.SizeGripStyle = SizeGripStyle.Hide;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      // A zero minimum keeps the zero Size below from being raised.
      this.MinimumSize = new Size(0, 0);
      this.ControlBox = false;
      this.FormBorderStyle = FormBorderStyle.None;
      // Fully transparent and borderless, so it stays unseen even when shown, until these are
      // changed.
      this.Opacity = 0;
      this.Size = new Size(0, 0);      
    }
  }
}
