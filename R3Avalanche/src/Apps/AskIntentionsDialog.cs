/*
 * Builds a small fixed-size dialog entirely in code, with a prompt label, a multiline box
 * prefilled with earlier intentions, and OK and Cancel buttons. Show runs it modally and copies
 * the edited text back into the caller's string only on OK. Cancelling or closing the dialog
 * leaves that string as it was.
 */
using System.Drawing;
using System.Windows.Forms;

namespace R3.Avalanche.Apps
{
    /// <summary>
    /// Asks the user what they intend by an action in an app; the answer is logged with the action.
    /// </summary>
    public class AskIntentionsDialog : Form
    {
        /// <summary>
        /// This is a field so that Show can read the typed text after the dialog closes but before
        /// it is disposed.
        /// </summary>
        private readonly TextBox intentionsBox = new TextBox();

        private AskIntentionsDialog(string appName, string action, string intentions)
        {
            Text = appName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(360, 150);

            Label label = new Label { Text = action + ": what are your intentions?", Location = new Point(12, 12), Size = new Size(336, 20) };
            // AcceptsReturn stays false, so pressing Enter in this multiline box presses OK
            // instead of starting a new line.
            intentionsBox.Multiline = true;
            intentionsBox.Text = intentions;
            intentionsBox.Location = new Point(12, 36);
            intentionsBox.Size = new Size(336, 66);
            // Giving each button a DialogResult makes a click close the modal dialog with that
            // result, with no click handler needed.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(192, 114) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 114) };
            Controls.AddRange(new Control[] { label, intentionsBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public static DialogResult Show(string appName, string action, ref string intentions)
        {
            using (AskIntentionsDialog dialog = new AskIntentionsDialog(appName, action, intentions))
            {
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // The text is read inside the using block, while the box still exists; the ref
                    // parameter is assigned only on OK.
                    intentions = dialog.intentionsBox.Text;
                }
                return result;
            }
        }
    }
}
