/*
 * One-row user controls that each edit a single named parameter inside an AppParameterValues
 * holder. ScriptParamEditor supplies the name label, the help nub and the change event. Each
 * subclass adds one input control, loads its value in acquireValueFromParameterHolder and, when
 * the input changes, writes it back with the matching Set*Param call and raises
 * ChangeAppliedToParameters. AppParametersValues must be assigned before ParamName, because
 * setting the name triggers the load. When no value is stored, the load falls back to
 * ParamSpecs[paramName].DefaultValue.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

using R3.Avalanche.Plugin;
using R3.Avalanche.SimApp;
using R3.Avalanche.Controls;

namespace R3.Avalanche.Apps
{
    #region ScriptParamEditor
    /// <summary>
    /// Parent class for all other *ParamEditor*. This class can show parameter name, UI to edit values of the parameter and help tips.
    /// </summary>
    public class ScriptParamEditor : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label paramNameLbl;
        private R3.Avalanche.Controls.ShapeControl shapeControl1;
        private System.ComponentModel.Container components = null;

		/// <summary>
		/// Subclasses read the current value from this holder and write each edit back into it.
		/// </summary>
		protected AppParameterValues appParameterValues;
        private PictureBox pictureBox1;
		private R3.Avalanche.Controls.HelpNub helpNub;
        /// <summary>
        /// Key used for both the ParamValues and the ParamSpecs lookups in every subclass.
        /// </summary>
        protected string paramName;

        /// <summary>
        /// Raised by fireChangeAppliedEvent after a subclass has written a new value; the sender is
        /// the editor and the event args are null.
        /// </summary>
        public event EventHandler ChangeAppliedToParameters;

        public ScriptParamEditor()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }//end override Dispose

        /// <summary>
        /// Gets or sets the parameter values to be edited.
        /// </summary>
        public AppParameterValues AppParametersValues
        {
            get { return appParameterValues; }
            set
            {
                // Assigning the holder does not refresh the display; only setting ParamName does.
                appParameterValues = value;
            }
        }//--------------------------------------

        /// <summary>
        /// Gets or sets the name of parameter to be edited. When the value is set, the editor can acquire the value of the parameter and show that value in this editor.
        /// </summary>
        public string ParamName
        {
            get { return paramName; }
            set
            {
                paramName = value;
                paramNameLbl.Text = value;
                // Loads the value for the new name, so AppParametersValues must already be set; on
                // the base class this call throws NotImplementedException.
                acquireValueFromParameterHolder();
            }
        }//--------------------------------------

        /// <summary>
        /// Gets or sets the default tool tip manager. This is used to show the prompt for the editors.
        /// </summary>
        public ToolTip ToolTipManager
        {
			get { return helpNub.ToolTipManager; }
			set { helpNub.ToolTipManager = value; }
        } //-----------------------------------

        /// <summary>
        /// Sets the usage string for the parameter to be edited. When this value is set, the help nub will apear; this can show the usage string to the user.
        /// </summary>
        public string UsageHint
        {
            get { return helpNub.TipText; }
            set
            {
                helpNub.TipText = value;
                // The nub is visible only for non-empty text, so setting null or an empty string
                // hides it.
                helpNub.Visible = !String.IsNullOrEmpty(helpNub.TipText);
            }
        }//--------------------------------------

        /// <summary>
        /// Class of child class should override this method to acquire a value of the parameter from AppParameterValues. For example, for a string editor,
        /// <code>
        /// protected override void acquireValueFromParameterHolder()
        /// {
        ///     if (appParameterValues.ParamValues.ContainsKey(paramName))
        ///     {
        ///         valueEdit.Text = appParameterValues.GetStringParam(paramName);
        ///     }
        ///     else
        ///     {
        ///         valueEdit.Text = (string)appParameterValues.ParamSpecs[paramName].DefaultValue;
        ///     }//endif
        /// }//----------------------------------------
        /// </code>
        /// </summary>
        protected virtual void acquireValueFromParameterHolder()
        {
            // Only subclasses that override this can accept a ParamName without throwing.
            throw new NotImplementedException("This editor doesn't yet know how to get its value from the app command");
        }//--------------------------------------------

        /// <summary>
        /// Child class should call this function when the values were changed in editors.
        /// </summary>
        protected void fireChangeAppliedEvent()
        {
            // Skipped when there are no subscribers, which avoids invoking a null delegate.
            if (ChangeAppliedToParameters != null)
            {
                ChangeAppliedToParameters(this, null);
            }//endif
        }//--------------------------------------

        #region Component Designer generated code
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScriptParamEditor));
            this.paramNameLbl = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.shapeControl1 = new R3.Avalanche.Controls.ShapeControl();
			this.helpNub = new R3.Avalanche.Controls.HelpNub();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // paramNameLbl
            // 
            this.paramNameLbl.BackColor = System.Drawing.Color.Transparent;
            this.paramNameLbl.Location = new System.Drawing.Point(22, 3);
            this.paramNameLbl.Name = "paramNameLbl";
            this.paramNameLbl.Size = new System.Drawing.Size(128, 15);
            this.paramNameLbl.TabIndex = 0;
            this.paramNameLbl.Text = "label1";
            this.paramNameLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(5, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(10, 10);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // shapeControl1
            // 
            this.shapeControl1.BevelColor = System.Drawing.Color.White;
            this.shapeControl1.Bevelled = true;
            this.shapeControl1.ForeColor = System.Drawing.Color.DarkGray;
            this.shapeControl1.Location = new System.Drawing.Point(168, 0);
            this.shapeControl1.Name = "shapeControl1";
            this.shapeControl1.Size = new System.Drawing.Size(4, 23);
            this.shapeControl1.Style = R3.Avalanche.Controls.ShapeStyle.LeftLine;
            this.shapeControl1.TabIndex = 1;
            this.shapeControl1.Text = "shapeControl1";
            this.shapeControl1.Visible = false;
            // 
            // helpNub
            // 
            this.helpNub.BackgroundImage = ((System.Drawing.Image)(SimAppResources.HelpNub));
            this.helpNub.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.helpNub.Location = new System.Drawing.Point(158, 3);
            this.helpNub.Margin = new System.Windows.Forms.Padding(0);
            this.helpNub.Name = "helpNub";
            this.helpNub.Size = new System.Drawing.Size(14, 14);
            this.helpNub.TabIndex = 4;
            this.helpNub.Visible = false;
            // 
            // ScriptParamEditor
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.helpNub);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.shapeControl1);
            this.Controls.Add(this.paramNameLbl);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ScriptParamEditor";
            this.Size = new System.Drawing.Size(500, 20);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }//endclass ScriptParamEditor

    #endregion

    #region StringParamEditor
    /// <summary>
    /// A parameter editor to edit a string parameter of AppCommand.
    /// </summary>
    public class StringParamEditor : ScriptParamEditor
    {
        /// <summary>
        /// Text box holding the string value; every change to its text is written straight into the
        /// holder.
        /// </summary>
        private System.Windows.Forms.TextBox valueEdit;
        private System.ComponentModel.Container components = null;

        public StringParamEditor()
        {
            InitializeComponent();
        }//--------------------------------------

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }//--------------------------------------

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.valueEdit = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// valueEdit
			// 
			this.valueEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.valueEdit.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.valueEdit.Location = new System.Drawing.Point(180, 0);
			this.valueEdit.Name = "valueEdit";
			this.valueEdit.Size = new System.Drawing.Size(312, 21);
			this.valueEdit.TabIndex = 2;
			this.valueEdit.Text = "";
			this.valueEdit.TextChanged += new System.EventHandler(this.valueEdit_TextChanged);
			// 
			// StringParamEditor
			// 
			this.Controls.Add(this.valueEdit);
			this.Name = "StringParamEditor";
			this.Controls.SetChildIndex(this.valueEdit, 0);
			this.ResumeLayout(false);

        }
        #endregion

        protected override void acquireValueFromParameterHolder()
        {
            // A stored value wins over the spec default. Setting Text raises TextChanged when the
            // text differs, so valueEdit_TextChanged then stores the loaded value and raises
            // ChangeAppliedToParameters, even when the value is the default.
            if (appParameterValues.ParamValues.ContainsKey(paramName))
            {
                valueEdit.Text = appParameterValues.GetStringParam(paramName);
            }
            else
            {
                // The cast requires DefaultValue to be a string or null; any other type throws
                // InvalidCastException.
                valueEdit.Text = (string)appParameterValues.ParamSpecs[paramName].DefaultValue;
            }//endif
        }//----------------------------------------


        private void valueEdit_TextChanged(object sender, System.EventArgs e)
        {
            // Runs on every keystroke, so the holder follows the box character by character.
            appParameterValues.SetStringParam(paramName, valueEdit.Text);
            fireChangeAppliedEvent();
        }//----------------------------------------
    }//endclass StringParamEditor

    #endregion

    #region IntegerParamEditor
    /// <summary>
    /// A parameter editor to edit a integer parameter of AppCommand.
    /// </summary>
    public class IntegerParamEditor : ScriptParamEditor
    {
		/// <summary>
		/// InitializeComponent configures this spinner with Minimum 0 and Maximum 1000000.
		/// </summary>
		private NumberEditor valueSpinner;
        private System.ComponentModel.Container components = null;

        public IntegerParamEditor()
        {
            InitializeComponent();
        }//-------------------------------------

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }//--------------------------------------

        #region Component Designer generated code
        private void InitializeComponent()
        {
			this.valueSpinner = new R3.Avalanche.Controls.NumberEditor();
			((System.ComponentModel.ISupportInitialize)(this.valueSpinner)).BeginInit();
			this.SuspendLayout();
			// 
			// valueSpinner
			// 
			this.valueSpinner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.valueSpinner.Location = new System.Drawing.Point(180, 0);
			this.valueSpinner.Name = "valueSpinner";
			this.valueSpinner.Minimum = 0;
			this.valueSpinner.Maximum = 1000000;
			this.valueSpinner.TabIndex = 2;
			this.valueSpinner.KeyUp += new System.Windows.Forms.KeyEventHandler(this.valueSpinner_KeyUp);
			this.valueSpinner.ValueChanged += new System.EventHandler(this.valueSpinner_ValueChanged);
			// 
			// IntegerParamEditor
			// 
			this.Controls.Add(this.valueSpinner);
			this.Name = "IntegerParamEditor";
			this.Controls.SetChildIndex(this.valueSpinner, 0);
			((System.ComponentModel.ISupportInitialize)(this.valueSpinner)).EndInit();
			this.ResumeLayout(false);

        }
        #endregion

        protected override void acquireValueFromParameterHolder()
        {
            if (appParameterValues.ParamValues.ContainsKey(paramName))
            {
                valueSpinner.Value = appParameterValues.GetIntParam(paramName);
            }
            else
            {
				// Unboxing with (int) requires a boxed int default: a null default throws
				// NullReferenceException and any other type throws InvalidCastException.
				valueSpinner.Value = (int)appParameterValues.ParamSpecs[paramName].DefaultValue;
            }//endif
        }//----------------------------------------

        private void valueSpinner_ValueChanged(object sender, System.EventArgs e)
        {
            appParameterValues.SetIntParam(paramName, (int)valueSpinner.Value);
            fireChangeAppliedEvent();
        }//----------------------------------------

        private void valueSpinner_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Called on every key release as well as on ValueChanged, so each release stores and
            // announces the current value even when it has not changed.
            valueSpinner_ValueChanged(null, null);
        }//--------------------------------------
	}//endclass IntegerParamEditor

    #endregion

    #region DoubleParamEditor
    /// <summary>
    /// A parameter editor to edit a double parameter of AppCommand.
    /// </summary>
    public class DoubleParamEditor : ScriptParamEditor
    {
		/// <summary>
		/// InitializeComponent configures this spinner with four decimal places, a range of 0 to
		/// 9999, and no wrap-around.
		/// </summary>
		private NumberEditor valueSpinner;
        private System.ComponentModel.Container components = null;

        public DoubleParamEditor()
        {
            InitializeComponent();
        }//--------------------------------------------

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }//-------------------------------------

        #region Component Designer generated code
        private void InitializeComponent()
        {
			this.valueSpinner = new R3.Avalanche.Controls.NumberEditor();
			((System.ComponentModel.ISupportInitialize)(this.valueSpinner)).BeginInit();
			this.SuspendLayout();
			// 
			// valueSpinner
			// 
			this.valueSpinner.BackColor = System.Drawing.Color.Transparent;
			this.valueSpinner.Cyclical = false;
			this.valueSpinner.DecimalPlaces = 4;
			this.valueSpinner.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.valueSpinner.Location = new System.Drawing.Point(180, 0);
			this.valueSpinner.Maximum = 9999F;
			this.valueSpinner.Minimum = 0F;
			this.valueSpinner.MinimumSize = new System.Drawing.Size(30, 20);
			this.valueSpinner.Name = "valueSpinner";
			this.valueSpinner.Size = new System.Drawing.Size(101, 32);
			this.valueSpinner.TabIndex = 2;
			this.valueSpinner.Value = 0F;
			this.valueSpinner.ValueChanged += new System.EventHandler(this.valueSpinner_ValueChanged);
			this.valueSpinner.KeyUp += new System.Windows.Forms.KeyEventHandler(this.valueSpinner_KeyUp);
			// 
			// DoubleParamEditor
			// 
			this.Controls.Add(this.valueSpinner);
			this.Name = "DoubleParamEditor";
			this.Controls.SetChildIndex(this.valueSpinner, 0);
			((System.ComponentModel.ISupportInitialize)(this.valueSpinner)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion

        protected override void acquireValueFromParameterHolder()
        {
            if (appParameterValues.ParamValues.ContainsKey(paramName))
            {
				valueSpinner.Value = (float)appParameterValues.GetDoubleParam(paramName);
            }
            else
            {
				valueSpinner.Value = (float)appParameterValues.ParamSpecs[paramName].DefaultValue;
            }//endif
        }//------------------------------

        private void valueSpinner_ValueChanged(object sender, System.EventArgs e)
        {
            appParameterValues.SetDoubleParam(paramName, valueSpinner.Value);
            fireChangeAppliedEvent();
        }//---------------------------------

        private void valueSpinner_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // As in IntegerParamEditor, every key release stores the current value again and
            // raises the event.
            valueSpinner_ValueChanged(null, null);
        }//--------------------------------------
	}//endclass DoubleParamEditor

    #endregion

    #region BoolParamEditor
    /// <summary>
    /// A parameter editor to edit a bool parameter of AppCommand.
    /// </summary>
    public class BoolParamEditor : ScriptParamEditor
    {
        /// <summary>
        /// Drop-down list with "False" at index 0 and "True" at index 1; boolGuiValue maps between
        /// the index and the bool.
        /// </summary>
        private System.Windows.Forms.ComboBox boolCombo;
        private System.ComponentModel.Container components = null;

        public BoolParamEditor()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
			this.boolCombo = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// boolCombo
			// 
			this.boolCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.boolCombo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.boolCombo.ItemHeight = 13;
			this.boolCombo.Items.AddRange(new object[] {
															"False",
															"True"});
			this.boolCombo.Location = new System.Drawing.Point(180, 0);
			this.boolCombo.Name = "boolCombo";
			this.boolCombo.Size = new System.Drawing.Size(76, 21);
			this.boolCombo.TabIndex = 2;
			this.boolCombo.SelectedIndexChanged += new System.EventHandler(this.boolCombo_SelectedIndexChanged);
			// 
			// BoolParamEditor
			// 
			this.Controls.Add(this.boolCombo);
			this.Name = "BoolParamEditor";
			this.Controls.SetChildIndex(this.boolCombo, 0);
			this.ResumeLayout(false);

        }
        #endregion

        protected override void acquireValueFromParameterHolder()
        {
            if (appParameterValues.ParamValues.ContainsKey(paramName))
            {
                // Assigning boolGuiValue changes SelectedIndex. When the index actually changes,
                // boolCombo_SelectedIndexChanged writes the loaded value back and raises
                // ChangeAppliedToParameters.
                boolGuiValue = appParameterValues.GetBoolParam(paramName);
            }
            else
            {
                // The (bool) unbox requires a boxed bool default; null or any other type throws.
                boolGuiValue = (bool)appParameterValues.ParamSpecs[paramName].DefaultValue;
            }//endif
        }//----------------------------------------

        private void boolCombo_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            appParameterValues.SetBoolParam(paramName, boolGuiValue);
            fireChangeAppliedEvent();
        }//----------------------------------------

        private bool boolGuiValue
        {
            // Index 0 reads as false and any other index reads as true, so an empty selection (-1)
            // also reads as true.
            get { return boolCombo.SelectedIndex == 0 ? false : true; }
            set { boolCombo.SelectedIndex = value ? 1 : 0; }
        }//--------------------------------------

    }//endclass BoolParamEditor
    #endregion

    #region DateTimeParamEditor
    /// <summary>
    /// A parameter editor to edit a DateTime parameter of AppCommand.
    /// </summary>
    public class DateTimeParamEditor : ScriptParamEditor
    {
        /// <summary>
        /// Supplies the date part; timeEdit, shown in up-down time format, supplies the time of
        /// day. Both are loaded with the same DateTime.
        /// </summary>
        private System.Windows.Forms.DateTimePicker dateEdit;
        private System.Windows.Forms.DateTimePicker timeEdit;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// True while acquireValueFromParameterHolder fills the pickers, so their ValueChanged
        /// events do not write back.
        /// </summary>
        private bool isUpdating;

        public DateTimeParamEditor()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
			this.dateEdit = new System.Windows.Forms.DateTimePicker();
			this.timeEdit = new System.Windows.Forms.DateTimePicker();
			this.SuspendLayout();
			// 
			// dateEdit
			// 
			this.dateEdit.Location = new System.Drawing.Point(180, 0);
			this.dateEdit.Name = "dateEdit";
			this.dateEdit.Size = new System.Drawing.Size(215, 22);
			this.dateEdit.TabIndex = 5;
			this.dateEdit.ValueChanged += new System.EventHandler(this.valueEdit_ValueChanged);
			// 
			// timeEdit
			// 
			this.timeEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.timeEdit.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.timeEdit.Location = new System.Drawing.Point(401, 0);
			this.timeEdit.Name = "timeEdit";
			this.timeEdit.ShowUpDown = true;
			this.timeEdit.Size = new System.Drawing.Size(183, 22);
			this.timeEdit.TabIndex = 6;
			this.timeEdit.ValueChanged += new System.EventHandler(this.valueEdit_ValueChanged);
			// 
			// DateTimeParamEditor
			// 
			this.Controls.Add(this.timeEdit);
			this.Controls.Add(this.dateEdit);
			this.Name = "DateTimeParamEditor";
			this.Size = new System.Drawing.Size(591, 28);
			this.Controls.SetChildIndex(this.dateEdit, 0);
			this.Controls.SetChildIndex(this.timeEdit, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion

        protected override void acquireValueFromParameterHolder()
        {
            try
            {
                // Without this flag, setting dateEdit first would raise ValueChanged while
                // timeEdit still showed the old time, and that mixed value would be stored.
                isUpdating = true;
                DateTime dateTime;
                if (appParameterValues.ParamValues.ContainsKey(paramName))
                {
                    dateTime = appParameterValues.GetDateTimeParam(paramName);
                }
                else
                {
                    dateTime = (DateTime)appParameterValues.ParamSpecs[paramName].DefaultValue;
                }//end if

                // DateTimePicker throws ArgumentOutOfRangeException for values outside
                // MinDate..MaxDate; the finally block still clears the flag.
                dateEdit.Value = dateTime;
                timeEdit.Value = dateTime;

            }//end try
            finally
            {
                isUpdating = false;
            }//end finally
        }//----------------------------------------

        private void valueEdit_ValueChanged(object sender, System.EventArgs e)
        {
            // Ignored during a load; otherwise each picker change stores the combined date and
            // time.
            if (isUpdating) { return; }//end if
            appParameterValues.SetDateTimeParam(paramName, DateTimeOnGui);
            fireChangeAppliedEvent();
        }//----------------------------------------

        private DateTime DateTimeOnGui
        {
            get
            {
                DateTime date = this.dateEdit.Value;
                DateTime time = this.timeEdit.Value;
                // Milliseconds are dropped and Kind is Unspecified. For example, a date picker on
                // day D and a time picker at 14:05:30.250 give D at 14:05:30.
                return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
            }
        }
    }//end class DateTimeParamEditor
    #endregion

    #region EnumParamEditor
    /// <summary>
    /// A parameter editor to edit an enum parameter of AppCommand.
    /// </summary>
    public class EnumParamEditor : ScriptParamEditor
    {
        /// <summary>
        /// Drop-down list refilled from the parameter's raw choices on every load.
        /// </summary>
        private System.Windows.Forms.ComboBox valueEdit;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Set during a load, so SelectedIndexChanged raised by Clear or by selecting the loaded
        /// value does not write back.
        /// </summary>
        private bool updating;

        public EnumParamEditor()
        {
            InitializeComponent();
        }//-------------------------------------

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }//--------------------------------------

        #region Component Designer generated code
        private void InitializeComponent()
        {
			this.valueEdit = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// valueEdit
			// 
			this.valueEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.valueEdit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.valueEdit.FormattingEnabled = true;
			this.valueEdit.Location = new System.Drawing.Point(180, 0);
			this.valueEdit.Name = "valueEdit";
			this.valueEdit.Size = new System.Drawing.Size(312, 22);
			this.valueEdit.TabIndex = 5;
			this.valueEdit.SelectedIndexChanged += new System.EventHandler(this.valueEdit_SelectedIndexChanged);
			// 
			// EnumParamEditor
			// 
			this.Controls.Add(this.valueEdit);
			this.Name = "EnumParamEditor";
			this.Controls.SetChildIndex(this.valueEdit, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion

        protected override void acquireValueFromParameterHolder()
        {
            try
            {
                updating = true;

                // BeginUpdate stops repainting while the items are replaced; EndUpdate in the
                // finally block restores it even after an exception.
                valueEdit.BeginUpdate();
                // Old items are cleared first, so choices never pile up across repeated loads.
                valueEdit.Items.Clear();

                List<string> choices = appParameterValues.GetRawEnumParameterChoices(paramName);
                valueEdit.Items.AddRange(choices.ToArray());

                string value;
                if (appParameterValues.ParamValues.ContainsKey(paramName))
                {
                    value = appParameterValues.GetRawEnumParameter(paramName);
                }
                else
                {
                    // The cast requires the spec default to be a string or null.
                    value = (string)appParameterValues.ParamSpecs[paramName].DefaultValue;
                }//endif

                // A stored or default value that is not among the choices is replaced by the
                // default. For example, choices A and B with a stored C select the default.
                value = convertToValidChoice(value);

                valueEdit.SelectedItem = value;
            }//end try
            catch (Exception exc)
            {
                // Any failure during the load is logged and swallowed, so the list may be left
                // partly filled; the finally block still ends the update and clears the flag.
                Utils.Devel.CriticalWriteException(exc);
            }//end catch
            finally
            {
                valueEdit.EndUpdate();
                updating = false;
            }//end finally
        }//----------------------------------------

        private void valueEdit_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (updating) { return; }//end if

            // With no selection, SelectedItem is null, which is not among the choices, so the
            // default is stored instead.
            string new_value = convertToValidChoice((string)valueEdit.SelectedItem);
            appParameterValues.SetRawEnumParam(paramName, new_value);
            fireChangeAppliedEvent();
        }//----------------------------------------

        private string convertToValidChoice(string chosen_value)
        {
            // Fetches the choice list again on each call. List<string>.Contains compares strings
            // exactly, so the match is case-sensitive.
            if (!appParameterValues.GetRawEnumParameterChoices(paramName).Contains(chosen_value))
            {
                chosen_value = (string)appParameterValues.ParamSpecs[paramName].DefaultValue;
            }//endif

            return chosen_value;
        }//end method convertToValidChoice
	}//endclass EnumParamEditor
	#endregion
}//endnamespace
