using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;


namespace R3.Avalanche.Controls
{
	/// <summary>
	/// The help nub is a "?" button that displays a tool tip containing
	/// the specified help text.
	/// </summary>
	public class HelpNub : UserControl
	{
		/// <summary>
		/// Holds the wrapped form, so TipText returns text with line breaks.
		/// </summary>
		string tipText;
		System.Windows.Forms.ToolTip toolTipManager;
		string captionText;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// Creates a new help nub.
		/// </summary>
		public HelpNub()
		{
			// This call is required by the designer.
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the tool tip manager that is used to show the help text.
		/// </summary>
		[DefaultValue((string)null)]
		public ToolTip ToolTipManager { 
			get { return toolTipManager; }
			set { 
				toolTipManager = value;
				refreshTip();
			}
		}

		/// <summary>
		/// Gets or sets the caption text for the help nub.
		/// </summary>
		public string CaptionText { 
			get { return captionText; }
			set { 
				captionText = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint (e);

			if (!String.IsNullOrEmpty(captionText)) {
				StringFormat format = new StringFormat();
				format.LineAlignment = StringAlignment.Center;
				format.Alignment = StringAlignment.Near;
				// Caption starts at x=15, to the right of the 14-pixel nub image.
				e.Graphics.DrawString(captionText, Font, 
					new SolidBrush(ForeColor), new RectangleF(15, 0, Width, Height), format);
			}

		}

		private void refreshTip() {
			if (toolTipManager != null)
				toolTipManager.SetToolTip(this, tipText);
		}

		/// <summary>
		/// Gets or sets the text that will be displayed in the tool tip.
		/// </summary>
		[DefaultValue((string)null)]
		public string TipText {
			get { 
				return tipText; 
			}
			set { 
				// Wrapped to 120 characters before it reaches the tool tip.
				tipText = Wrap(value, 120);
				refreshTip();
			}
		}

		/// <summary>
		/// Null gives "". Line breaks, tabs, &lt;br&gt; and no-break spaces become spaces, and a
		/// space is added after . , ; &gt; so these become break points. Every line ends with "\n",
		/// including the last. Example with maxLength 10: "aaa bbb ccc" becomes " aaa bbb\nccc\n".
		/// </summary>
		public static string Wrap(string text, int maxLength)
		{
			if (text == null)
			{
				return "";
			}

			text = text.Replace("\n", " ");
			text = text.Replace("\r", " ");
			text = text.Replace(".", ". ");
			text = text.Replace(">", "> ");
			text = text.Replace("\t", " ");
			text = text.Replace(",", ", ");
			text = text.Replace(";", "; ");
			text = text.Replace("<br>", " ");
			text = text.Replace("\u00A0", " ");

			string[] words = text.Split(' ');
			int len = 0;
			// Initial capacity only. A maxLength of 0 throws DivideByZeroException here.
			ArrayList lines = new ArrayList(text.Length / maxLength);
			string line = "";
			bool hack = false;

			foreach (string word in words)
			{
				if (word.Length > 0)
				{
					if (word.Substring(0, 1) == "<")
					{
						// From a word starting with "<" up to one containing ">", words are
						// appended without length checks. The run stays on one line and len is not
						// advanced.
						hack = true;
					}

					if (hack)
					{
						// This is a hack
						if (line.EndsWith("."))
						{
							line += word;
						}
						else
						{
							line = line + " " + word;
						}

						if (word.IndexOf(">") > -1)
						{
							// end of hack
							hack = false;
						}
					}
					else
					{
						if (len + word.Length + 1 < maxLength)
						{
							line = line + " " + word;
							len = len + word.Length + 1;
						}
						else
						{
							lines.Add(line);
							line = word;
							len = word.Length;
						}
					}

				}
			}

			if (line != "")
			{
				lines.Add(line);
			}

			string s = "";
			foreach (string line2 in lines)
				s += line2 + "\n";

			return s;
		}
		
		protected override void OnClick(EventArgs e) {
			base.OnClick (e);
			// Re-registers the tip on click.
			refreshTip();
		}

		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave (e);
			// Hides the tip as soon as the pointer leaves.
			if (toolTipManager != null)
				toolTipManager.Hide(this);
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
			this.SuspendLayout();
			// 
			// HelpNub
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackgroundImage = ControlsResources.HelpNub;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "HelpNub";
			this.Size = new System.Drawing.Size(14, 14);
			this.ResumeLayout(false);

		}
		#endregion
	}}
