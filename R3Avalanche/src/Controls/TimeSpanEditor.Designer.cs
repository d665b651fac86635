using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace R3.Avalanche.Controls
{
    partial class TimeSpanEditor
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.daysPanel = new Panel();
            this.daysEditor = new KryptonNumericUpDown();
            this.kryptonLabel1 = new KryptonLabel();
            this.hoursPanel = new Panel();
            this.hoursEditor = new KryptonNumericUpDown();
            this.kryptonLabel2 = new KryptonLabel();
            this.minsPanel = new System.Windows.Forms.Panel();
            this.minsEditor = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.mainLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.secondsPanel = new System.Windows.Forms.Panel();
            this.secsEditor = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.msecsPanel = new System.Windows.Forms.Panel();
            this.msecsEditor = new ComponentFactory.Krypton.Toolkit.KryptonNumericUpDown();
            this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.daysPanel.SuspendLayout();
            this.hoursPanel.SuspendLayout();
            this.minsPanel.SuspendLayout();
            this.mainLayoutPanel.SuspendLayout();
            this.secondsPanel.SuspendLayout();
            this.msecsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // daysPanel
            // 
            this.daysPanel.AutoSize = true;
            this.daysPanel.Controls.Add(this.daysEditor);
            this.daysPanel.Controls.Add(this.kryptonLabel1);
            this.daysPanel.Dock = DockStyle.Left;
            this.daysPanel.Location = new System.Drawing.Point(3, 3);
            this.daysPanel.Name = "daysPanel";
            this.daysPanel.Size = new System.Drawing.Size(81, 25);
            this.daysPanel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.daysPanel.TabIndex = 0;
            // 
            // daysEditor
            // 
            this.daysEditor.Location = new System.Drawing.Point(2, 1);
            this.daysEditor.Name = "daysEditor";
            this.daysEditor.Size = new System.Drawing.Size(44, 21);
            this.daysEditor.TabIndex = 0;
            this.daysEditor.ValueChanged += anyEditor_ValueChanged;
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Location = new System.Drawing.Point(45, 2);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new System.Drawing.Size(33, 19);
            this.kryptonLabel1.TabIndex = 1;
            this.kryptonLabel1.Values.Text = "days";
            //
            // hoursPanel
            // 
            this.hoursPanel.AutoSize = true;
            this.hoursPanel.Controls.Add(this.hoursEditor);
            this.hoursPanel.Controls.Add(this.kryptonLabel2);
            this.hoursPanel.Dock = DockStyle.Left;
            this.hoursPanel.Location = new System.Drawing.Point(84, 3);
            this.hoursPanel.Margin = new Padding(0, 3, 0, 3);
            this.hoursPanel.Name = "hoursPanel";
            this.hoursPanel.Size = new System.Drawing.Size(86, 25);
            this.hoursPanel.TabIndex = 1;
            //
            // hoursEditor
            // 
            this.hoursEditor.Location = new System.Drawing.Point(2, 1);
            this.hoursEditor.Name = "hoursEditor";
            this.hoursEditor.Size = new System.Drawing.Size(44, 21);
            this.hoursEditor.TabIndex = 0;
            this.hoursEditor.ValueChanged += anyEditor_ValueChanged;
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new System.Drawing.Point(45, 2);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(38, 19);
            this.kryptonLabel2.TabIndex = 1;
            this.kryptonLabel2.Values.Text = "hours";
            // 
            // minsPanel
            // 
            this.minsPanel.AutoSize = true;
            this.minsPanel.Controls.Add(this.minsEditor);
            this.minsPanel.Controls.Add(this.kryptonLabel3);
            this.minsPanel.Dock = DockStyle.Left;
            this.minsPanel.Location = new System.Drawing.Point(170, 3);
            this.minsPanel.Margin = new Padding(0, 3, 0, 3);
            this.minsPanel.Name = "minsPanel";
            this.minsPanel.Size = new System.Drawing.Size(82, 25);
            this.minsPanel.TabIndex = 2;
            // 
            // minsEditor
            // 
            this.minsEditor.Location = new System.Drawing.Point(2, 1);
            this.minsEditor.Name = "minsEditor";
            this.minsEditor.Size = new System.Drawing.Size(44, 21);
            this.minsEditor.TabIndex = 0;
            this.minsEditor.ValueChanged += anyEditor_ValueChanged;
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.Location = new System.Drawing.Point(45, 2);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.Size = new System.Drawing.Size(34, 19);
            this.kryptonLabel3.TabIndex = 1;
            this.kryptonLabel3.Values.Text = "mins";
            // 
            // mainLayoutPanel
            // 
            this.mainLayoutPanel.AutoSize = true;
            this.mainLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.mainLayoutPanel.Controls.Add(this.daysPanel);
            this.mainLayoutPanel.Controls.Add(this.hoursPanel);
            this.mainLayoutPanel.Controls.Add(this.minsPanel);
            this.mainLayoutPanel.Controls.Add(this.secondsPanel);
            this.mainLayoutPanel.Controls.Add(this.msecsPanel);
            this.mainLayoutPanel.Dock = DockStyle.Fill;
            this.mainLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.mainLayoutPanel.Margin = new Padding(0);
            this.mainLayoutPanel.Name = "mainLayoutPanel";
            this.mainLayoutPanel.Size = new System.Drawing.Size(420, 31);
            this.mainLayoutPanel.TabIndex = 4;
            // 
            // secondsPanel
            // 
            this.secondsPanel.AutoSize = true;
            this.secondsPanel.Controls.Add(this.secsEditor);
            this.secondsPanel.Controls.Add(this.kryptonLabel4);
            this.secondsPanel.Dock = DockStyle.Left;
            this.secondsPanel.Location = new System.Drawing.Point(252, 3);
            this.secondsPanel.Margin = new Padding(0, 3, 0, 3);
            this.secondsPanel.Name = "secondsPanel";
            this.secondsPanel.Size = new System.Drawing.Size(79, 25);
            this.secondsPanel.TabIndex = 3;
            // 
            // secsEditor
            // 
            this.secsEditor.Location = new System.Drawing.Point(2, 1);
            this.secsEditor.Name = "secsEditor";
            this.secsEditor.Size = new System.Drawing.Size(44, 21);
            this.secsEditor.TabIndex = 0;
            this.secsEditor.ValueChanged += anyEditor_ValueChanged;
            // 
            // kryptonLabel4
            // 
            this.kryptonLabel4.Location = new System.Drawing.Point(45, 2);
            this.kryptonLabel4.Name = "kryptonLabel4";
            this.kryptonLabel4.Size = new System.Drawing.Size(31, 19);
            this.kryptonLabel4.TabIndex = 1;
            this.kryptonLabel4.Values.Text = "secs";
            // 
            // msecsPanel
            // 
            this.msecsPanel.AutoSize = true;
            this.msecsPanel.Controls.Add(this.msecsEditor);
            this.msecsPanel.Controls.Add(this.kryptonLabel5);
            this.msecsPanel.Dock = DockStyle.Left;
            this.msecsPanel.Location = new System.Drawing.Point(331, 3);
            this.msecsPanel.Margin = new Padding(0, 3, 0, 3);
            this.msecsPanel.Name = "msecsPanel";
            this.msecsPanel.Size = new System.Drawing.Size(89, 25);
            this.msecsPanel.TabIndex = 4;
            // 
            // msecsEditor
            // 
            this.msecsEditor.Location = new System.Drawing.Point(2, 1);
            this.msecsEditor.Name = "msecsEditor";
            this.msecsEditor.Size = new System.Drawing.Size(44, 21);
            this.msecsEditor.TabIndex = 0;
            this.msecsEditor.ValueChanged += anyEditor_ValueChanged;
            // 
            // kryptonLabel5
            // 
            this.kryptonLabel5.Location = new System.Drawing.Point(45, 2);
            this.kryptonLabel5.Name = "kryptonLabel5";
            this.kryptonLabel5.Size = new System.Drawing.Size(41, 19);
            this.kryptonLabel5.TabIndex = 1;
            this.kryptonLabel5.Values.Text = "msecs";
            // 
            // TimeSpanEditor
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.mainLayoutPanel);
            this.Name = "TimeSpanEditor";
            this.Size = new System.Drawing.Size(420, 31);
            this.daysPanel.ResumeLayout(false);
            this.daysPanel.PerformLayout();
            this.hoursPanel.ResumeLayout(false);
            this.hoursPanel.PerformLayout();
            this.minsPanel.ResumeLayout(false);
            this.minsPanel.PerformLayout();
            this.mainLayoutPanel.ResumeLayout(false);
            this.mainLayoutPanel.PerformLayout();
            this.secondsPanel.ResumeLayout(false);
            this.secondsPanel.PerformLayout();
            this.msecsPanel.ResumeLayout(false);
            this.msecsPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Panel daysPanel;
        private KryptonNumericUpDown daysEditor;
        private KryptonLabel kryptonLabel1;
        private Panel hoursPanel;
        private KryptonNumericUpDown hoursEditor;
        private KryptonLabel kryptonLabel2;
        private Panel minsPanel;
        private KryptonNumericUpDown minsEditor;
        private KryptonLabel kryptonLabel3;
        private FlowLayoutPanel mainLayoutPanel;
        private Panel secondsPanel;
        private KryptonNumericUpDown secsEditor;
        private KryptonLabel kryptonLabel4;
        private Panel msecsPanel;
        private KryptonNumericUpDown msecsEditor;
        private KryptonLabel kryptonLabel5;

        #endregion
    }
}
