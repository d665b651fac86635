/*
 * Shows a boolean sim var's value as text in the style chosen by the variable. The style is read
 * once in the constructor and applied each time a value is displayed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
	/// <summary>
    /// Summary description for SVBoolDisplay.
	/// </summary>
    public class SVBoolDisplay : SVDisplayBase
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// This is a copy of the variable's DisplayStyle taken at construction, so later changes to
        /// the variable's style are not seen.
        /// </summary>
        private SVBoolDisplayStyle displayStyle;


		protected SVBoolDisplay()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

        /// <summary>
        /// This constructor skips InitializeComponent, so components stays null. Dispose allows for
        /// that.
        /// </summary>
        public SVBoolDisplay(SimVarBool boolVar)
            : base(boolVar)
        {
            displayStyle = boolVar.DisplayStyle;
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
		}
		#endregion

        #region ISimVarDisplay implementation

        public override void DisplayCurrentValue(object val)
        {
            if (val is bool)
            {
                // For example, true is shown as "Yes" under YesNo and as "True" under TrueFalse.
                switch (displayStyle)
                {
                    case SVBoolDisplayStyle.YesNo:
                        base.ValueText = (bool)val ? "Yes" : "No";
                        return;
                    case SVBoolDisplayStyle.TrueFalse:
                        base.ValueText = (bool)val ? "True" : "False";
                        return;
                    // Any other style falls back to the Yes/No wording.
                    default:
                        base.ValueText = (bool)val ? "Yes" : "No";
                        return;
                }
            }

            // Only boxed bool values are accepted; any other type throws.
            throw new Exception("SVBoolDisplay is not designed to display " + val.GetType() + " type values");
        }

        #endregion
    }
}
