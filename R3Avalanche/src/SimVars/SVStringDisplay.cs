/*
 * A read-only display for a SimVarString. It passes the variable to SVDisplayBase and shows each
 * value it is given through the inherited ValueText. Values that are not strings are rejected with
 * an exception. The IGuiControl members below forward straight to Control.
 */
using System;
using System.Drawing;
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;
using R3.Avalanche;
using R3.Avalanche.Types;
using R3.Avalanche.SimVars;

namespace R3.Avalanche.SimVars
{
	public class SVStringDisplay : SVDisplayBase, ISimVarDisplay
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// This constructor is for the designer. It is the only path that runs InitializeComponent.
		/// </summary>
		protected SVStringDisplay()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// This constructor does not call InitializeComponent, so components stays null. Dispose
		/// then skips that container.
		/// </summary>
		public SVStringDisplay(SimVarString stringVar) : base(stringVar)
		{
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
		/// A string is shown unchanged. Any other type throws, and the message names that type. A
		/// null val fails the type test, so val.GetType() throws NullReferenceException before the
		/// message exception is built.
		/// </summary>
		public override void DisplayCurrentValue(System.Object val)
		{
			if (val is string)
			{
				ValueText = val as string;
			}
			else
			{
				throw new Exception("SVStringDisplay is not designed to display " + val.GetType() + " type values");
			}
		}
		#endregion

        #region IGuiControl Members

        /// <summary>
        /// Explicit IGuiControl members that hand every call to the inherited Control member of the
        /// same name.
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
