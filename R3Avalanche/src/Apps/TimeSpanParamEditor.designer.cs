using System.Windows.Forms;
using R3.Avalanche.Controls;

namespace R3.Avalanche.Apps {
    partial class TimeSpanParamEditor {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public TimeSpanParamEditor() {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
        	this.valueEdit = new TimeSpanEditor();
        	this.SuspendLayout();
        	// 
        	// valueEdit
        	// 
        	this.valueEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
        	this.valueEdit.AutoSize = true;
        	this.valueEdit.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        	this.valueEdit.BackColor = System.Drawing.Color.Transparent;
        	this.valueEdit.Duration = System.TimeSpan.Parse("00:00:00");
        	this.valueEdit.Location = new System.Drawing.Point(180, 0);
        	this.valueEdit.MilliSecondsEditorVisible = false;
        	this.valueEdit.Name = "valueEdit";
        	this.valueEdit.SecondsEditorVisible = true;
        	this.valueEdit.Size = new System.Drawing.Size(331, 31);
        	this.valueEdit.TabIndex = 5;
        	this.valueEdit.OnDurationChanged += new System.EventHandler(this.valueEdit_OnDurationChanged);
        	// 
        	// TimeSpanParamEditor
        	// 
        	this.AutoSize = true;
        	this.Controls.Add(this.valueEdit);
        	this.Name = "TimeSpanParamEditor";
        	this.Size = new System.Drawing.Size(608, 34);
        	this.Controls.SetChildIndex(this.valueEdit, 0);
        	this.ResumeLayout(false);
        	this.PerformLayout();
        }
        #endregion

    	private TimeSpanEditor valueEdit;
    }
}
