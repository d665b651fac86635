/*
 * Search field that shows a prompt while empty and unfocused, and exposes the typed text, trimmed
 * and lowercased, through SearchText. Enter removes the prompt, and Leave puts it back in grey
 * when nothing was typed. Each real text change stores the normalized text and raises
 * SearchTextChanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// Summary description for SearchBox.
	/// </summary>
	public class SearchBox : System.Windows.Forms.UserControl
	{
		private const string SEARCH_PROMPT = "(type here to search)";

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TextBox textBox;

		public event EventHandler SearchTextChanged;
		private System.Windows.Forms.PictureBox searchIcon;
		private ComponentFactory.Krypton.Toolkit.KryptonButton clearButton;
		private ShapeControl shapeControl1;

		private string searchText = "";
		
		public SearchBox()
		{
			// Required designer support

			this.InitializeComponent();

			// set up initial look

			textBox.Text = SEARCH_PROMPT;
		}

		/// <summary>
		/// Text equal to the prompt counts as an empty search and raises no event; this covers the
		/// prompt set in the constructor and by Leave. Otherwise "  Foo " is stored as "foo" and
		/// listeners are notified.
		/// </summary>
		private void textBox_TextChanged(object sender, System.EventArgs e)
		{
			// ignore the search prompt
			
			if (textBox.Text != SEARCH_PROMPT)
			{
				// update the search text
				this.searchText = this.textBox.Text.Trim().ToLower();

				// tell anyone listening of new content
				if (this.SearchTextChanged != null)
					this.SearchTextChanged(this, null);
			}
			else
			{
				this.searchText = "";
			}
		}

		private void clearButton_Click(object sender, System.EventArgs e)
		{
			// Clearing fires TextChanged with empty text, so listeners see an empty search.
			this.textBox.Clear();
			this.textBox.Focus();
		}

		public string SearchText
		{
			get
			{
				return this.searchText;
			}
			set
			{
				// The getter returns the normalized copy made in textBox_TextChanged, not this raw
				// value.
				this.textBox.Text = value;
			}
		}

		private void textBox_Enter(object sender, System.EventArgs e)
		{
			if (textBox.Text == SEARCH_PROMPT)
			{
				textBox.Text = "";
				textBox.ForeColor = Color.Black;
			}
		}

		private void textBox_Leave(object sender, System.EventArgs e)
		{
			if (textBox.Text == "")
			{
				textBox.Text = SEARCH_PROMPT;
				textBox.ForeColor = Color.DarkGray;
			}
		}


		#region Component Designer generated code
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

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBox = new System.Windows.Forms.TextBox();
			this.searchIcon = new System.Windows.Forms.PictureBox();
			this.clearButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
			this.shapeControl1 = new R3.Avalanche.Controls.ShapeControl();
			((System.ComponentModel.ISupportInitialize)(this.searchIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// textBox
			// 
			this.textBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBox.Location = new System.Drawing.Point(24, 4);
			this.textBox.MaxLength = 80;
			this.textBox.Name = "textBox";
			this.textBox.Size = new System.Drawing.Size(228, 16);
			this.textBox.TabIndex = 0;
			this.textBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			this.textBox.Enter += new System.EventHandler(this.textBox_Enter);
			this.textBox.Leave += new System.EventHandler(this.textBox_Leave);
			// 
			// searchIcon
			// 
			this.searchIcon.Image = ((System.Drawing.Image)(Avalanche.Controls.ControlsResources.SearchFlatIcon));
			this.searchIcon.Location = new System.Drawing.Point(1, 3);
			this.searchIcon.Name = "searchIcon";
			this.searchIcon.Size = new System.Drawing.Size(17, 18);
			this.searchIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.searchIcon.TabIndex = 1;
			this.searchIcon.TabStop = false;
			// 
			// clearButton
			// 
			this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.clearButton.BackColor = System.Drawing.Color.White;
			this.clearButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.clearButton.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(150)), ((System.Byte)(220)));
			this.clearButton.Location = new System.Drawing.Point(256, 5);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(13, 12);
			this.clearButton.StateCommon.Back.Color1 = System.Drawing.Color.White;
			this.clearButton.StateCommon.Back.Color2 = System.Drawing.Color.White;
			this.clearButton.StateCommon.Back.Draw = ComponentFactory.Krypton.Toolkit.InheritBool.True;
			this.clearButton.StateCommon.Content.Padding = new System.Windows.Forms.Padding(-3, -3, -4, -4);
			this.clearButton.StateCommon.Content.ShortText.Color1 = System.Drawing.Color.CornflowerBlue;
			this.clearButton.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.clearButton.StateCommon.Content.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Center;
			this.clearButton.StateNormal.Back.Color1 = System.Drawing.Color.White;
			this.clearButton.StateNormal.Back.Color2 = System.Drawing.Color.White;
			this.clearButton.StateNormal.Border.Draw = ComponentFactory.Krypton.Toolkit.InheritBool.False;
			this.clearButton.StateNormal.Border.DrawBorders = ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.None;
			this.clearButton.StatePressed.Back.Color1 = System.Drawing.Color.White;
			this.clearButton.StatePressed.Back.Color2 = System.Drawing.Color.White;
			this.clearButton.StateTracking.Back.Color1 = System.Drawing.Color.White;
			this.clearButton.StateTracking.Back.Color2 = System.Drawing.Color.White;
			this.clearButton.StateTracking.Border.Color1 = System.Drawing.Color.White;
			this.clearButton.StateTracking.Border.Color2 = System.Drawing.Color.White;
			this.clearButton.StateTracking.Border.Draw = ComponentFactory.Krypton.Toolkit.InheritBool.False;
			this.clearButton.StateTracking.Border.DrawBorders = ((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders)((((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom) 
						| ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left) 
						| ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right)));
			this.clearButton.TabIndex = 5;
			this.clearButton.TabStop = false;
			this.clearButton.Values.Text = "X";
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// shapeControl1
			// 
			this.shapeControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.shapeControl1.BackColor = System.Drawing.Color.White;
			this.shapeControl1.BevelColor = System.Drawing.Color.White;
			this.shapeControl1.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(170)), ((System.Byte)(220)));
			this.shapeControl1.Location = new System.Drawing.Point(21, 0);
			this.shapeControl1.Name = "shapeControl1";
			this.shapeControl1.Size = new System.Drawing.Size(251, 23);
			this.shapeControl1.Style = R3.Avalanche.Controls.ShapeStyle.Rectangle;
			this.shapeControl1.TabIndex = 6;
			this.shapeControl1.Text = "shapeControl1";
			// 
			// SearchBox
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.clearButton);
			this.Controls.Add(this.searchIcon);
			this.Controls.Add(this.textBox);
			this.Controls.Add(this.shapeControl1);
			this.Name = "SearchBox";
			this.Size = new System.Drawing.Size(274, 23);
			((System.ComponentModel.ISupportInitialize)(this.searchIcon)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
