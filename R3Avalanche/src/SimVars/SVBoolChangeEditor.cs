/*
 * Hosts a form editor for a change that sets a boolean sim var. Two radio buttons choose the value
 * TRUE or FALSE, and a label shows the variable's name. Assigning Item loads a change into the
 * editor. Clicking either radio button reports an edit to the base class. The two copy overrides
 * move the variable name and value between the change object and the controls, in one direction
 * each.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
	public class SVBoolChangeEditor : SVChangeEditorBase, ISimVarChangeEditor
	{
		private RadioButton setFalseOption;
        private RadioButton setTrueOption;

		private SVBoolChange myChange;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SVBoolChangeEditor()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}
		public SVBoolChangeEditor(System.Collections.IDictionary config)
			: this()
		{
		    if (config == null)
		        return;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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
			this.setFalseOption = new System.Windows.Forms.RadioButton();
            this.setTrueOption = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// setFalseOption
			// 
			this.setFalseOption.Location = new System.Drawing.Point(20, 115);
			this.setFalseOption.Name = "setFalseOption";
			this.setFalseOption.Size = new System.Drawing.Size(231, 22);
			this.setFalseOption.TabIndex = 1;
			this.setFalseOption.Text = "Set its value to FALSE";
			this.setFalseOption.Click += new System.EventHandler(this.eitherSetOption_Click);
			// 
            // setTrueOption
			// 
            this.setTrueOption.Checked = true;
            this.setTrueOption.Location = new System.Drawing.Point(20, 90);
            this.setTrueOption.Name = "setTrueOption";
            this.setTrueOption.Size = new System.Drawing.Size(231, 22);
            this.setTrueOption.TabIndex = 3;
            this.setTrueOption.TabStop = true;
            this.setTrueOption.Text = "Set its value to TRUE";
            this.setTrueOption.Click += new System.EventHandler(this.eitherSetOption_Click);
			// 
			// SVBoolChangeEditor
			// 
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(232)), ((System.Byte)(235)), ((System.Byte)(244)));
            this.Controls.Add(this.setTrueOption);
			this.Controls.Add(this.setFalseOption);
			
			this.Name = "SVBoolChangeEditor";
		    this.Controls.SetChildIndex(varNameLbl, 0);
			this.Controls.SetChildIndex(this.setFalseOption, 0);
			this.Controls.SetChildIndex(this.setTrueOption, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

        public override ISimEffect Item
        {
            get
            {
                return myChange;
            }
            set
            {
                // The `as` cast turns any effect that is not an SVBoolChange into null, and both
                // copy methods then do nothing.
                myChange = value as SVBoolChange;
                notifyNewItemForEditing();
            }
        }

		private void eitherSetOption_Click(object sender, System.EventArgs e)
		{
            notifyItemChanged();
		}

		protected override void copyItemToEditorsInternal()
		{
			if (myChange != null)
			{
                varNameLbl.Text = myChange.VarName;

				// Only the Set operation can be shown; any other operation throws rather than
				// leaving the controls stale.
				if (myChange.Operation == SVBoolOperation.Set)
				{
                    // Both buttons are assigned explicitly so that exactly one of them ends up
                    // checked, whatever state the buttons were in before.
                    setTrueOption.Checked = myChange.Value;
                    setFalseOption.Checked = !myChange.Value;
                    // Other options would go here, when they exist
				}
				else
					throw new Exception("New boolean operation not yet handled by editor: " + myChange.Operation);
			}
		}

        protected override void copyEditorsToItemInternal()
		{
			if (myChange != null)
                copyEditorsToItem(myChange);
		}

        private void copyEditorsToItem(SVBoolChange change)
        {
            change.VarName = varNameLbl.Text;
            // Set is always written, so on a round trip any other operation is replaced. Value is
            // true only when the TRUE button is checked.
            change.Operation = SVBoolOperation.Set;
            change.Value = setTrueOption.Checked;
            // Other options would go here, when they exist
        }

        public SVBoolDisplayStyle DisplayStyle
        {
            set
            {
            }
        }
	}
}
