/*
 * A WinForms editor for a string change on a simulation variable. It copies the name and value of
 * an SVStringChange into the inherited varNameLbl and into valueTextBox, and copies them back
 * again. Every edit to the text raises notifyItemChanged. The explicit IGuiControl members forward
 * to the control's own layout and visibility members.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using R3.Avalanche;
using R3.Avalanche.Types;
using R3.Avalanche.SimVars;

namespace R3.Avalanche.SimVars
{

	#region SVStringChangeEditor
	public class SVStringChangeEditor : SVChangeEditorBase, ISimVarChangeEditor
	{
		#region Controls
		private System.Windows.Forms.RadioButton setCombo;
		private TextBox valueTextBox;
		#endregion
		private System.ComponentModel.Container components = null;
		public SVStringChangeEditor()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Builds the designer layout first through this(). It then applies an optional "maxlength"
		/// entry from the configuration. Other keys are ignored.
		/// </summary>
		public SVStringChangeEditor(System.Collections.IDictionary config) : this()
		{
			if(config.Contains("maxlength"))
			{
				// The entry must be a boxed int. A long or a string here throws
				// InvalidCastException from the unboxing cast.
				setMaxLength((int)config["maxlength"]);
			}
		}

		private void setMaxLength(int max_length)
		{ 
			valueTextBox.MaxLength = max_length;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
            this.setCombo = new System.Windows.Forms.RadioButton();
            this.valueTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // setCombo
            // 
            this.setCombo.Checked = true;
            this.setCombo.Location = new System.Drawing.Point(20, 85);
            this.setCombo.Name = "setCombo";
            this.setCombo.Size = new System.Drawing.Size(179, 24);
            this.setCombo.TabIndex = 3;
            this.setCombo.TabStop = true;
            this.setCombo.Text = "Set a new value";
            // 
            // valueTextBox
            // 
            this.valueTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.valueTextBox.Location = new System.Drawing.Point(184, 82);
            this.valueTextBox.Name = "valueTextBox";
            this.valueTextBox.Size = new System.Drawing.Size(194, 27);
            this.valueTextBox.TabIndex = 10;
            this.valueTextBox.TextChanged += new System.EventHandler(this.valueTextBox_TextChanged);
            // 
            // SVStringChangeEditor
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(235)))), ((int)(((byte)(244)))));
            this.Controls.Add(this.valueTextBox);
            this.Controls.Add(this.setCombo);
            this.Name = "SVStringChangeEditor";
            this.Size = new System.Drawing.Size(385, 225);
            this.Controls.SetChildIndex(this.setCombo, 0);
            this.Controls.SetChildIndex(this.varNameLbl, 0);
            this.Controls.SetChildIndex(this.valueTextBox, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region ISimVarChangeEditor Members


		/// <summary>
		/// This holds the item being edited. It stays null when Item is given anything other than
		/// an SVStringChange.
		/// </summary>
		SVStringChange myChange;

		public override ISimEffect Item
		{
			get { return myChange; }
			set
			{
				// Because of the 'as' cast, an item of another type is stored as null. Both copy
				// methods then do nothing.
				myChange = value as SVStringChange;
				notifyNewItemForEditing();
			}
		}

		protected override void copyEditorsToItemInternal()
		{
			if (myChange != null)
			{
				copyEditorsToItem(myChange);
			}
		}

		private void copyEditorsToItem(SVStringChange change)
		{
			change.VarName = varNameLbl.Text;
			// The operation is always Set. The only choice the layout offers is the single
			// pre-checked setCombo button.
			change.Operation = SVStringOperation.Set;
			change.Value = valueTextBox.Text;
		}

		protected override void copyItemToEditorsInternal()
		{
			if (myChange != null)
			{
				varNameLbl.Text = myChange.VarName;
				// A null Value shows as an empty box rather than failing.
				valueTextBox.Text = myChange.Value != null ? myChange.Value.ToString() : "";
			}
		}
		#endregion

		/// <summary>
		/// This also fires when copyItemToEditorsInternal assigns Text, if the new text differs
		/// from the current text.
		/// </summary>
		private void valueTextBox_TextChanged(object sender, System.EventArgs e)
		{
			notifyItemChanged();
		}

        #region IGuiControl Members

        /// <summary>
        /// Each IGuiControl member below only forwards to the matching Control member of this
        /// editor.
        /// </summary>
        System.Windows.Forms.Control IGuiControl.Parent
        {
            get { return this.Parent; }
            set { this.Parent = value; }
        }

        int IGuiControl.Top
        {
            get { return this.Top; }
        }

        int IGuiControl.Left
        {
            get { return this.Left; }
        }

        int IGuiControl.Width
        {
            get { return this.Width; }
        }

        int IGuiControl.Height
        {
            get { return this.Height; }
        }

        void IGuiControl.SetBounds(int x, int y, int width, int height)
        {
            this.SetBounds(x, y, width, height);
        }

        System.Drawing.Size IGuiControl.PreferredSize
        {
            get { return this.PreferredSize; }
        }

        System.Drawing.Size IGuiControl.Size
        {
            get { return this.Size; }
            set { this.Size = value; }
        }

        System.Drawing.Point IGuiControl.Location { 
            get { return this.Location; }
            set { this.Location = value; } 
        }

        bool IGuiControl.Visible { 
            get { return this.Visible; }
            set { this.Visible = value; } 
        }

        void IGuiControl.SendToBack()
        {
            this.SendToBack();
        }

        void IGuiControl.BringToFront()
        {
            this.BringToFront();
        }

        bool IGuiControl.Focus()
        {
            return this.Focus();
        }

        #endregion
    }
	#endregion
}
