/*
 * A value editor for time-span variables, built from three NumericUpDown boxes for hours, minutes
 * and seconds. CurrentValue folds the three boxes into one TimeSpan and splits a TimeSpan back
 * into them. Value changes and key releases in any box raise VarValueChanged. The IGuiControl
 * members forward to the UserControl.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimVars
{
	public class SVTimeSpanValueEditor : System.Windows.Forms.UserControl, ISimVarValueEditor
	{
		public event EventHandler VarValueChanged;
		private System.Windows.Forms.NumericUpDown hourEdit;
		private System.Windows.Forms.NumericUpDown minEdit;
		private System.Windows.Forms.NumericUpDown secEdit;

		public SVTimeSpanValueEditor()
		{
			InitializeComponent();

			// Both ValueChanged and KeyUp are hooked, so listeners also hear keys released while
			// typing. One edit can raise VarValueChanged more than once.
			hourEdit.ValueChanged += new EventHandler(onValueChanged);
			minEdit.ValueChanged += new EventHandler(onValueChanged);
			secEdit.ValueChanged += new EventHandler(onValueChanged);

			hourEdit.KeyUp += new KeyEventHandler(onKeyReleased);
			minEdit.KeyUp += new KeyEventHandler(onKeyReleased);
			secEdit.KeyUp += new KeyEventHandler(onKeyReleased);
		}

		private void onKeyReleased(object sender, KeyEventArgs e)
		{
			fireChanged();
		}

		private void onValueChanged(object sender, EventArgs e)
		{
			fireChanged();
		}

		private void fireChanged()
		{
			if (VarValueChanged != null)
			{
				VarValueChanged(this, null);
			}
		}
	
		#region ISimVarValueEditor Members
		public object CurrentValue
		{
			get
			{
				// All three boxes are summed in seconds. For example, 1 h 30 m 15 s gives
				// 3600+1800+15 = 5415, which is 01:30:15. The largest value is 99:59:59, or 359999
				// seconds.
				return System.TimeSpan.FromSeconds((int)(hourEdit.Value * 3600 + minEdit.Value * 60 + secEdit.Value));
			}
			set
			{
				try
				{
					// Whole days are folded into hours, so 1 day 2 h shows as 26. Milliseconds are
					// dropped.
					System.TimeSpan span = (System.TimeSpan)value;

					hourEdit.Value = span.Days * 24 + span.Hours;
					minEdit.Value = span.Minutes;
					secEdit.Value = span.Seconds;
				}
				catch (Exception)
				{
					hourEdit.Value = 0;
					minEdit.Value = 0;
					secEdit.Value = 0;
				}
			}
		}

		/// <summary>
		/// A fixed 180 by 27 suggestion, separate from the control's own size.
		/// </summary>
		public Size SuggestedSize
		{
			get { return new Size(180, 27); }
		}

		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.hourEdit = new System.Windows.Forms.NumericUpDown();
            this.minEdit = new System.Windows.Forms.NumericUpDown();
            this.secEdit = new System.Windows.Forms.NumericUpDown();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.hourEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.secEdit)).BeginInit();
            this.SuspendLayout();
            // 
            // hourEdit
            // 
            this.hourEdit.Location = new System.Drawing.Point(0, 0);
            this.hourEdit.Maximum = new decimal(new int[] {99, 0, 0, 0});
            this.hourEdit.Name = "hourEdit";
            this.hourEdit.Size = new System.Drawing.Size(40, 20);
            this.hourEdit.TabIndex = 0;
            // 
            // minEdit
            // 
            this.minEdit.Location = new System.Drawing.Point(57, 0);
            this.minEdit.Maximum = new decimal(new int[] {59, 0, 0, 0});
            this.minEdit.Name = "minEdit";
            this.minEdit.Size = new System.Drawing.Size(40, 20);
            this.minEdit.TabIndex = 1;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new System.Drawing.Point(42, 4);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(10, 11);
            label1.TabIndex = 3;
            label1.Text = "h";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label2.Location = new System.Drawing.Point(99, 4);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(13, 11);
            label2.TabIndex = 4;
            label2.Text = "m";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label3.Location = new System.Drawing.Point(156, 5);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(9, 11);
            label3.TabIndex = 5;
            label3.Text = "s";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // secEdit
            // 
            this.secEdit.Location = new System.Drawing.Point(114, 0);
            this.secEdit.Maximum = new decimal(new int[] {59, 0, 0, 0});
            this.secEdit.Name = "secEdit";
            this.secEdit.Size = new System.Drawing.Size(40, 20);
            this.secEdit.TabIndex = 6;
            // 
            // SVTimeSpanValueEditor
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(label3);
            this.Controls.Add(label2);
            this.Controls.Add(this.secEdit);
            this.Controls.Add(this.minEdit);
            this.Controls.Add(this.hourEdit);
            this.Controls.Add(label1);
            this.MinimumSize = new System.Drawing.Size(165, 21);
            this.Name = "SVTimeSpanValueEditor";
            this.Size = new System.Drawing.Size(165, 21);
            ((System.ComponentModel.ISupportInitialize)(this.hourEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.secEdit)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion

        #region IGuiControl Members

        /// <summary>
        /// These IGuiControl members forward straight to the UserControl's own members.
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

        System.Drawing.Point IGuiControl.Location
        {
            get { return this.Location; }
            set { this.Location = value; }
        }

        bool IGuiControl.Visible
        {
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
}
