/*
 * A WinForms editor for an SVTimeSpanChange. Three radio buttons choose Set, Add or Subtract, and
 * a TimeSpanEditor holds the duration. The editor is moved beside whichever button is active.
 * copyItemToEditorsInternal loads the name, duration and operation into the controls, and
 * copyEditorsToItemInternal writes them back. Clicking a button or changing the duration calls
 * notifyItemChanged.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using R3.Avalanche.Controls;
using R3.Avalanche;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
	#region SVTimeSpanChangeEditor
	public class SVTimeSpanChangeEditor : SVChangeEditorBase, ISimVarChangeEditor
	{
		#region Controls
		private System.Windows.Forms.RadioButton setRadioBtn;
		private System.Windows.Forms.RadioButton addRadioBtn;
		private System.Windows.Forms.RadioButton subRadioBtn;
		private R3.Avalanche.Controls.TimeSpanEditor timespanEditor;
		#endregion
		/// <summary>
		/// Set only through Range, from the "range" configuration entry.
		/// </summary>
		private TimeSpanRange range;
		private SVTimeSpanChange myChange;
		private System.ComponentModel.Container components = null;

		public SVTimeSpanChangeEditor()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public SVTimeSpanChangeEditor(System.Collections.IDictionary config) : this()
		{
			if(config.Contains("range"))
			{
				// The entry must hold a TimeSpanRange, or the cast throws.
				Range = (TimeSpanRange)config["range"];
			}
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
            base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.addRadioBtn = new System.Windows.Forms.RadioButton();
            this.subRadioBtn = new System.Windows.Forms.RadioButton();
            this.setRadioBtn = new System.Windows.Forms.RadioButton();
            this.timespanEditor = new R3.Avalanche.Controls.TimeSpanEditor();
            this.SuspendLayout();
            // 
            // addRadioBtn
            // 
            this.addRadioBtn.Location = new System.Drawing.Point(20, 120);
            this.addRadioBtn.Name = "addRadioBtn";
            this.addRadioBtn.Size = new System.Drawing.Size(243, 23);
            this.addRadioBtn.TabIndex = 1;
            this.addRadioBtn.Text = "Increase it by a duration";
            this.addRadioBtn.Click += new System.EventHandler(this.radioButton_Click);
            // 
            // subRadioBtn
            // 
            this.subRadioBtn.Location = new System.Drawing.Point(20, 150);
            this.subRadioBtn.Name = "subRadioBtn";
            this.subRadioBtn.Size = new System.Drawing.Size(248, 24);
            this.subRadioBtn.TabIndex = 2;
            this.subRadioBtn.Text = "Decrease it by a duration";
            this.subRadioBtn.Click += new System.EventHandler(this.radioButton_Click);
            // 
            // setRadioBtn
            // 
            this.setRadioBtn.Checked = true;
            this.setRadioBtn.Location = new System.Drawing.Point(20, 89);
            this.setRadioBtn.Name = "setRadioBtn";
            this.setRadioBtn.Size = new System.Drawing.Size(195, 23);
            this.setRadioBtn.TabIndex = 3;
            this.setRadioBtn.TabStop = true;
            this.setRadioBtn.Text = "Set a new duration";
            this.setRadioBtn.Click += new System.EventHandler(this.radioButton_Click);
            // 
            // timespanEditor
            // 
            this.timespanEditor.AutoSize = true;
            this.timespanEditor.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.timespanEditor.BackColor = System.Drawing.Color.Transparent;
            this.timespanEditor.Duration = System.TimeSpan.Parse("00:00:00");
            this.timespanEditor.Location = new System.Drawing.Point(211, 84);
            this.timespanEditor.MilliSecondsEditorVisible = false;
            this.timespanEditor.Name = "timespanEditor";
            this.timespanEditor.SecondsEditorVisible = true;
            this.timespanEditor.Size = new System.Drawing.Size(371, 36);
            this.timespanEditor.TabIndex = 4;
            this.timespanEditor.OnDurationChanged += new System.EventHandler(this.timespanEditor_OnDurationChanged);
            // 
            // SVTimeSpanChangeEditor
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(235)))), ((int)(((byte)(244)))));
            this.Controls.Add(this.timespanEditor);
            this.Controls.Add(this.setRadioBtn);
            this.Controls.Add(this.subRadioBtn);
            this.Controls.Add(this.addRadioBtn);
            this.Name = "SVTimeSpanChangeEditor";
            this.Controls.SetChildIndex(this.varNameLbl, 0);
            this.Controls.SetChildIndex(this.addRadioBtn, 0);
            this.Controls.SetChildIndex(this.subRadioBtn, 0);
            this.Controls.SetChildIndex(this.setRadioBtn, 0);
            this.Controls.SetChildIndex(this.timespanEditor, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region ISimVarChangeEditor Members


		public override ISimEffect Item 
		{
			get { return myChange; }
			set 
			{
				// An item of any other type is stored as null. Loading the editors then does
				// nothing.
				myChange = value as SVTimeSpanChange;
				notifyNewItemForEditing();
			}
		}

		/// <summary>
		/// Unlike the reverse copy, this has no null test. Item must hold an SVTimeSpanChange
		/// first, or change.VarName throws NullReferenceException.
		/// </summary>
		protected override void copyEditorsToItemInternal()
		{   
			copyEditorsToItem(myChange);
		}

		private void copyEditorsToItem(SVTimeSpanChange change)
		{
			change.VarName = varNameLbl.Text;
			change.Operation = getSelectedOperation();
			change.Value = timespanEditor.Duration;
		}

		protected override void copyItemToEditorsInternal()
		{
			if (myChange != null)
			{
                varNameLbl.Text = myChange.VarName;
				timespanEditor.Duration = myChange.Value;
				setSelectedOperation(myChange.Operation);
			}
		}

		/// <summary>
		/// Checks the button for the operation and moves the duration editor so its left edge sits
		/// at that button's right edge. For example, setRadioBtn at x 20 with width 195 puts the
		/// editor at Left 215, Top 89. This is done here as well as in radioButton_Click, because
		/// setting Checked in code does not raise Click.
		/// </summary>
		private void setSelectedOperation(SVTimeSpanOperation operation)
		{
			RadioButton opRadioBtn = null;

			switch(operation)
			{
				case SVTimeSpanOperation.Set:
					opRadioBtn = setRadioBtn;
					break;
				case SVTimeSpanOperation.Add:
					opRadioBtn = addRadioBtn;
					break;
				case SVTimeSpanOperation.Subtract:
					opRadioBtn = subRadioBtn;
					break;
				default:
					// Only the three known operations have buttons. Any other value stops the load
					// here, before any button is checked.
					throw new Exception("Unknown time-span operation: " + operation);
			}

			opRadioBtn.Checked = true;
			timespanEditor.Left = opRadioBtn.Right;
			timespanEditor.Top = opRadioBtn.Top;
		}

		/// <summary>
		/// Falls back to Set when no button is checked.
		/// </summary>
		private SVTimeSpanOperation getSelectedOperation()
		{
			if (setRadioBtn.Checked)
			{
				return SVTimeSpanOperation.Set;
			}
			else if (addRadioBtn.Checked)
			{
				return SVTimeSpanOperation.Add;
			}
			else if (subRadioBtn.Checked)
			{
				return SVTimeSpanOperation.Subtract;
			}

			return SVTimeSpanOperation.Set;
		}
		#endregion

		/// <summary>
		/// Shared by all three radio buttons. It gives the same repositioning as
		/// setSelectedOperation for a button the user clicked.
		/// </summary>
		private void radioButton_Click(object sender, System.EventArgs e)
		{
			RadioButton rb = (RadioButton)sender;

			timespanEditor.Left = rb.Right;
			timespanEditor.Top = rb.Top;

			notifyItemChanged();
		}

		public TimeSpanRange Range
		{
			get
			{
				return range;
			}
			// Each of the four listed ranges makes the duration editor visible. Any other value
			// only updates the stored field.
			set
			{
				range = value;

				switch(value)
				{
					case TimeSpanRange.Days:
						timespanEditor.Visible = true;
						break;
					case TimeSpanRange.Hours:
						timespanEditor.Visible = true;
						break;
					case TimeSpanRange.Mins:
						timespanEditor.Visible = true;
						break;
					case TimeSpanRange.Secs:
						timespanEditor.Visible = true;
						break;
				}
			}
		}

		private void timespanEditor_OnDurationChanged(object sender, System.EventArgs e)
		{
			notifyItemChanged();
		}
        #region IGuiControl Members

        /// <summary>
        /// These IGuiControl members forward directly to the inherited Control members.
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
