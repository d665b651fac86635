/*
 * Provides a drop-down list editor with two fixed entries, False at index 0 and True at index 1.
 * The selected index is the stored boolean, and each change of selection raises VarValueChanged.
 */
using System;
using System.Windows.Forms;

using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
    /// <summary>
    /// Summary description for SVBoolValueEditor.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Component")]
    public class SVBoolValueEditor : ComboBox, ISimVarValueEditor
	{
		public event EventHandler VarValueChanged;


		public SVBoolValueEditor()
		{
			this.Items.Add("False");
			this.Items.Add("True");
            this.DropDownStyle = ComboBoxStyle.DropDownList;
			// The handler is attached after this line, so the initial selection does not raise
			// VarValueChanged.
			this.SelectedIndex = 0;
            this.SelectedIndexChanged += new EventHandler(SVBoolValueEditor_SelectedIndexChanged);
		}

        private void SVBoolValueEditor_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Listeners receive null event args. Programmatic index changes made through
            // CurrentValue also reach this handler.
            if (VarValueChanged != null)
                VarValueChanged(this, null);
        }

        #region ISimVarValueEditor implementation

        public object CurrentValue
        {
            get
            {
                // Index 1 is the True entry.
                return SelectedIndex == 1;
            }
            set
            {
                // A null value selects False. A non-bool value makes the unboxing cast throw.
                if (value != null)
                {
                    SelectedIndex = (bool)value ? 1 : 0;
                }
                else
                {
                    SelectedIndex = 0;
                }
            }
        }

        public System.Drawing.Size SuggestedSize
        {
            get
            {
                return new System.Drawing.Size(120, 30);
            }
        }

        #endregion
    }
}
