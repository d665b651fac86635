/*
 * A plain TextBox that serves as the value editor for string variables. Its CurrentValue reads and
 * writes the text. Each TextChanged event is passed on as VarValueChanged, so listeners hear every
 * edit, including programmatic ones.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using R3.Avalanche.Types;
using R3.Avalanche;

namespace R3.Avalanche.SimVars
{
	public class SVStringValueEditor : TextBox, ISimVarValueEditor
	{
		public event EventHandler VarValueChanged;

		public SVStringValueEditor()
		{
			this.TextChanged += new EventHandler(onTextChanged);
		}

		private void onTextChanged(object sender, EventArgs e)
		{
			fireChanged();
		}

		/// <summary>
		/// Raises VarValueChanged only when there is a subscriber. It passes null for the event
		/// args, so handlers must not read them.
		/// </summary>
		private void fireChanged()
		{
			if (VarValueChanged != null)
			{
				VarValueChanged(this, null);
			}
		}

		#region ISimVarValueEditor Members

		/// <summary>
		/// Reading always returns a string. Writing calls ToString on any object, so the integer 5
		/// becomes "5", and null becomes "".
		/// </summary>
		public object CurrentValue
		{
			get { return this.Text; }
			
			set 
			{
				this.Text = (value != null) ? value.ToString() : "";
			}
		}

		/// <summary>
		/// A fixed 180 by 30 size, whatever text or font is in use.
		/// </summary>
		public Size SuggestedSize
		{
			get { return new Size(180, 30); }
		}

		#endregion

        #region IGuiControl Members

        /// <summary>
        /// These members forward IGuiControl calls to the TextBox's own Control members.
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
            get { return this.PreferredSize;}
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
