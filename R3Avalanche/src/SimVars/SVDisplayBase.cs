/*
 * Lays out a caption label docked left and a value label docked right. The caption comes from the
 * sim variable when one is given, and the value text is set by DisplayCurrentValue or by
 * subclasses through ValueText.
 */
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
    /// <summary>
    /// Shows a sim variable as its caption beside its current value. Subclasses format the value
    /// into ValueText; by default the variable's own display string is shown.
    /// </summary>
    public class SVDisplayBase : UserControl, ISimVarDisplay
    {
        private readonly ISimVar simVar;
        private readonly Label captionLabel;
        private readonly Label valueLabel;

        protected SVDisplayBase()
        {
            captionLabel = new Label { AutoSize = true, Dock = DockStyle.Left };
            valueLabel = new Label { AutoSize = true, Dock = DockStyle.Right };
            Controls.Add(valueLabel);
            Controls.Add(captionLabel);
            // The control is one label line tall.
            Height = captionLabel.PreferredHeight;
        }

        public SVDisplayBase(ISimVar simVar) : this()
        {
            this.simVar = simVar;
            // A null variable leaves the caption empty and makes DisplayCurrentValue fall back to
            // the value's own ToString.
            if (simVar != null)
                VarCaption = simVar.Caption;
        }

        public string VarCaption
        {
            get { return captionLabel.Text; }
            set { captionLabel.Text = value; }
        }

        protected string ValueText
        {
            get { return valueLabel.Text; }
            set { valueLabel.Text = value; }
        }

        public int PreferredWidth
        {
            get { return captionLabel.PreferredWidth + valueLabel.PreferredWidth + Padding.Horizontal; }
        }

        public virtual void DisplayCurrentValue(object val)
        {
            // With no variable, a null value shows as an empty string rather than throwing.
            ValueText = simVar != null ? simVar.GetDisplayStringFromValue(val) : (val != null ? val.ToString() : "");
        }
    }
}
