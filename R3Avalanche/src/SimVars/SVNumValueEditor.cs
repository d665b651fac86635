using System;
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
    /// <summary>
    /// Edits the value of a number variable; the value is a double.
    /// </summary>
    public class SVNumValueEditor : NumericUpDown, ISimVarValueEditor
    {
        public event EventHandler VarValueChanged;

        public SVNumValueEditor()
        {
            Minimum = decimal.MinValue;
            Maximum = decimal.MaxValue;
            DecimalPlaces = 2;
            ValueChanged += (sender, e) => VarValueChanged?.Invoke(this, null);
        }

        public object CurrentValue
        {
            get { return (double)Value; }
            // Null sets zero; any other value must convert to a number.
            set { Value = value != null ? Convert.ToDecimal(value) : 0; }
        }

        public Size SuggestedSize
        {
            get { return new Size(120, 30); }
        }
    }
}
