/*
 * A read-only display for a SimVarTimeSpan. At construction it copies the variable's minimum,
 * maximum and range and exposes them as Min, Max and Range. Each value it is given is shown as
 * TimeSpan text through ValueText, and any other type raises an exception.
 */
using System;
using System.Drawing;
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;
using R3.Avalanche;
using R3.Avalanche.Types;


namespace R3.Avalanche.SimVars
{
	public class SVTimeSpanDisplay : SVDisplayBase, ISimVarDisplay
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// These are captured once by the public constructor. The designer constructor leaves both
		/// at TimeSpan.Zero.
		/// </summary>
		private System.TimeSpan minValue;
		private System.TimeSpan maxValue;
		private TimeSpanRange range;

		protected SVTimeSpanDisplay()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Runs no InitializeComponent, so components stays null in Dispose. Min and Max hold
		/// TimeSpan struct copies taken here.
		/// </summary>
		public SVTimeSpanDisplay(SimVarTimeSpan durationVar) : base(durationVar)
		{
			minValue = durationVar.MinValue;
			maxValue = durationVar.MaxValue;
			range = durationVar.Range;
		}

		/// <summary>
		/// Min, Max and Range are read-only and return the values stored at construction.
		/// DisplayCurrentValue does not consult them.
		/// </summary>
		public System.TimeSpan Min
		{
			get { return minValue; }
		}

		public System.TimeSpan Max
		{
			get { return maxValue; }
		}

		public TimeSpanRange Range
		{
			get { return range; }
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region ISimVarDisplay Members

		/// <summary>
		/// Uses TimeSpan.ToString: 90 minutes shows as "01:30:00" and 26 hours as "1.02:00:00". As
		/// with the string display, a null val throws NullReferenceException from GetType.
		/// </summary>
		public override void DisplayCurrentValue(System.Object val)
		{
			if (val is System.TimeSpan)
			{
				ValueText = val.ToString();
			}
			else
			{
                throw new Exception("SVTimeSpanDisplay is not designed to display " + val.GetType() + " values");
			}
		}
        #endregion

        #region IGuiControl Members

        /// <summary>
        /// Explicit IGuiControl members, each forwarding to the Control member of the same name.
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
