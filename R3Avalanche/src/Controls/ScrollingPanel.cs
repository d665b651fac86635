using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// Summary description for ScrollingPanel.
	/// </summary>
	public class ScrollingPanel : System.Windows.Forms.UserControl
	{
		//********************************************************
		//	DECLARATIONS
		//********************************************************

		Hashtable controlSizes = new Hashtable();			// map controls to preferred sizes
		/// <summary>
		/// List order is the left-to-right layout order. Every control in it needs an entry in
		/// controlSizes, or updateSizing unboxes null and throws.
		/// </summary>
		ArrayList controls = new ArrayList();				// list of child controls

		/// <summary>
		/// Stays false between BeginUpdate and EndUpdate.
		/// </summary>
		bool autosizing = true;

		public static int VERTICAL_BORDER = 5;

		// container code

		private System.ComponentModel.Container components = null;

		private const int GAP = 5;
		private SkinPanel scrollArea;
		private Skin backgroundSkin;
		private System.Windows.Forms.Panel ContentsPanel;

		bool scrollEnabled = false;					// to start scrolling, call setScrollEnabled(true)
		/// <summary>
		/// minScrollX..maxScrollX is the allowed range of ContentsPanel.Left. When the contents
		/// fit, both hold the same centred offset.
		/// </summary>
		int minScrollX = 0;	// When scrolling is off, allow for a small amount of off-center if the contents panel > contents area 

		private System.Timers.Timer ScrollTimer;

		int maxScrollX = 0;
		private ShapeControl ScrollLock;

		/// <summary>
		/// 0 when the contents fit, so timer ticks then move nothing.
		/// </summary>
		int scrollDir;			// -1 or 1

		int dragStart;
		bool dragging = false;	// consider ContentsPanel_MouseMove events to be mouse dragging of the panel 
		/// <summary>
		/// Timer state recorded during a drag and restored on mouse-up.
		/// </summary>
		bool wasScrolling = true;

		int totalMoved = 0;	// for one drag operation


		//********************************************************
		//	CONSTRUCTION
		//********************************************************

		public ScrollingPanel()
		{
			InitializeComponent();

			this.setScrollEnabled(true);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.scrollArea = new SkinPanel();
			this.ScrollLock = new R3.Avalanche.Controls.ShapeControl();
			this.ContentsPanel = new System.Windows.Forms.Panel();
			this.ScrollTimer = new System.Timers.Timer();
			this.scrollArea.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ScrollTimer)).BeginInit();
			this.SuspendLayout();
			// 
			// scrollArea
			// 
			this.scrollArea.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.scrollArea.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(223)), ((System.Byte)(225)), ((System.Byte)(238)));
			this.scrollArea.Controls.Add(this.ScrollLock);
			this.scrollArea.Controls.Add(this.ContentsPanel);
			this.scrollArea.Location = new System.Drawing.Point(1, 1);
			this.scrollArea.Name = "scrollArea";
			this.scrollArea.Size = new System.Drawing.Size(862, 58);
			this.scrollArea.Skin = null;
			this.scrollArea.SkinID = "";
			this.scrollArea.TabIndex = 0;
			// 
			// ScrollLock
			// 
			this.ScrollLock.BackColor = System.Drawing.Color.Transparent;
			this.ScrollLock.BevelColor = System.Drawing.Color.Empty;
			this.ScrollLock.ForeColor = System.Drawing.Color.Green;
			this.ScrollLock.Location = new System.Drawing.Point(5, 5);
			this.ScrollLock.Name = "ScrollLock";
			this.ScrollLock.Size = new System.Drawing.Size(10, 10);
			this.ScrollLock.Style = R3.Avalanche.Controls.ShapeStyle.Rectangle;
			this.ScrollLock.TabIndex = 3;
			this.ScrollLock.Text = "shapeControl1";
			this.ScrollLock.Thickness = 6;
			this.ScrollLock.Click += new System.EventHandler(this.ScrollLock_Click);
			// 
			// ContentsPanel
			// 
			this.ContentsPanel.BackColor = System.Drawing.Color.Transparent;
			this.ContentsPanel.Location = new System.Drawing.Point(245, 0);
			this.ContentsPanel.Name = "ContentsPanel";
			this.ContentsPanel.Size = new System.Drawing.Size(340, 104);
			this.ContentsPanel.TabIndex = 0;
			this.ContentsPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ContentsPanel_MouseMove);
			this.ContentsPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ContentsPanel_MouseDown);
			this.ContentsPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ContentsPanel_MouseUp);
			// 
			// ScrollTimer
			// 
			this.ScrollTimer.SynchronizingObject = this;
			this.ScrollTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.ScrollTimer_Elapsed);
			// 
			// ScrollingPanel
			// 
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.scrollArea);
			this.Name = "ScrollingPanel";
			this.Size = new System.Drawing.Size(865, 60);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.ScrollingPanel_Paint);
			this.SizeChanged += new System.EventHandler(this.ScrollingPanel_SizeChanged);
			this.scrollArea.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ScrollTimer)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		//********************************************************
		//	PUBLIC API
		//********************************************************

		/// <summary>
		/// Gets or sets the Skin applied to the scroll area of the scrolling panel.
		/// The scroll area is the background, with opaque panels containing the controls.
		/// Note that the skin is constant, it does not change with resizing (don't use a 
		/// gradient!)
		/// </summary>
		public Skin BackgroundSkin
		{
			get
			{
				return this.backgroundSkin;
			}
			set
			{
				this.backgroundSkin = value;
				this.scrollArea.Skin = value;
			}
		}

		public void AddControl(Control control, Size preferredSize)
		{
			controls.Add(control);
			// Adding a control that is already present lists it twice and hooks its mouse handlers
			// twice.
			controlSizes[control] = preferredSize;

			if (autosizing)
				updateSizing();

			control.Parent = this.ContentsPanel;

			// add the drag / scroll hooks to the control as well, so it doesn't break them
			control.MouseDown += new MouseEventHandler(ContentsPanel_MouseDown);
			control.MouseUp += new MouseEventHandler(ContentsPanel_MouseUp);
			control.MouseMove += new MouseEventHandler(ContentsPanel_MouseMove);
		}

		/// <summary>
		/// Change the preferred size of an existing control 
		/// </summary>
		/// <param name="control"></param>
		/// <param name="preferredSize"></param>
		public void UpdateControlSize(Control control, Size preferredSize)
		{
			controlSizes[control] = preferredSize;

			if (autosizing)
				updateSizing();
		}

		public void RemoveControl(Control control)
		{
			this.controls.Remove(control);
			this.controlSizes.Remove(control);

			control.MouseDown -= new MouseEventHandler(ContentsPanel_MouseDown);
			control.MouseUp -= new MouseEventHandler(ContentsPanel_MouseUp);
			control.MouseMove -= new MouseEventHandler(ContentsPanel_MouseMove);
			control.Parent = null;

			updateSizing();
		}

		/// <summary>
		///	Freeze the child control layout until EndUpdate is called 
		/// </summary>
		public void BeginUpdate()
		{
			this.autosizing = false;
		}

		/// <summary>
		///	Unfreeze the child control layout; leave scroll history unchanged by recomputing child control layout 
		/// </summary>
		public void EndUpdate()
		{
			this.autosizing = true;

			updateSizing();
		}



		//********************************************************
		//	INTERNALS
		//********************************************************

		private void updateSizing()
		{
			int nextX = 0;

			// calculate the size of the popup as the sum of the child max sizes

			for (int i = 0; i < controls.Count; i++)
			{
				Control control = (Control)(controls[i]);

				Size preferredSize = (Size)(controlSizes[control]);

				// Children are laid out in a row, separated by GAP only between neighbours. For
				// widths 100, 50, 80 the left edges are 0, 105, 160 and the total width is 240.
				// Heights fill the scroll area minus Margin.
				control.SetBounds(nextX, Margin.Top, preferredSize.Width, scrollArea.Height - Margin.Top - Margin.Bottom);

				nextX += preferredSize.Width;

				if (i < controls.Count - 1)
					nextX += GAP;
			}

			int maxWidth = nextX;
			int maxHeight = scrollArea.Height;

			ContentsPanel.Size = new Size(maxWidth, maxHeight);

			updateScrollExtents();
		}

		private void updateScrollExtents()
		{
			int messageWidth = ContentsPanel.Width;
			int panelWidth = scrollArea.Width;

			int halfMessageWidth = messageWidth / 2;
			int halfPanelWidth = panelWidth / 2;

			// For example, 240 wide contents in an 862 wide area centre at 431 − 120 = 311.
			// doScrollUpdate snaps Left there before scrollDir is zeroed.
			if (messageWidth < panelWidth)
			{
				// small message: scroll around inside the panel
				minScrollX = halfPanelWidth - halfMessageWidth;
				maxScrollX = halfPanelWidth - halfMessageWidth;

				doScrollUpdate();

				setScrollingPossible(false);
			}
			else
			{
				// large message: strictly scroll inside the panel
				int add = messageWidth - panelWidth;

				minScrollX = -add;
				maxScrollX = 0;

				setScrollingPossible(true);
			}

			// if the panel moves outside the bounds it should be, put it back "onscreen"

			if (this.ContentsPanel.Left < minScrollX)
				this.ContentsPanel.Left = minScrollX;
			else if (this.ContentsPanel.Left > maxScrollX)
				this.ContentsPanel.Left = maxScrollX;
		}

		private void setScrollingPossible(bool possible)
		{
			if (possible)
			{
				scrollDir = -1;
				// The timer starts only if the user has not locked scrolling. ScrollLock is shown
				// only when the contents overflow.
				ScrollTimer.Enabled = this.scrollEnabled;

				ScrollLock.Visible = true;
			}
			else
			{
				this.scrollDir = 0;
				ScrollTimer.Enabled = false;

				ScrollLock.Visible = false;
			}
		}

		/// <summary>
		/// SynchronizingObject marshals this handler onto the UI thread. With the default 100 ms
		/// interval, the panel moves about 10 px per second.
		/// </summary>
		private void ScrollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (!this.dragging)
				doScrollUpdate();
		}

		private void doScrollUpdate()
		{
			// The panel moves one pixel per tick and reverses direction at either end.
			int newLeft = this.ContentsPanel.Left + this.scrollDir;

			if (newLeft < this.minScrollX)
			{
				scrollDir = -scrollDir;
				newLeft = minScrollX;
			}
			else if (newLeft > maxScrollX)
			{
				scrollDir = -scrollDir;
				newLeft = maxScrollX;
			}

			ContentsPanel.Left = newLeft;
		}

		private void ScrollLock_Click(object sender, System.EventArgs e)
		{
			setScrollEnabled(!this.scrollEnabled);
		}

		private void setScrollEnabled(bool enabled)
		{
			this.scrollEnabled = enabled;
			this.ScrollTimer.Enabled = enabled;

			this.ScrollLock.ForeColor = (enabled) ? Color.Green : Color.Red;
		}

		private void ContentsPanel_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (this.dragging)
			{
				this.wasScrolling = this.ScrollTimer.Enabled;

				// The children move with the panel, so the pointer stays near dragStart in their
				// coordinates, and each move adds only the new offset.
				int dx = e.X - this.dragStart;

				totalMoved += dx;

				int newLeft = this.ContentsPanel.Left + dx;

				if (newLeft < minScrollX)
					newLeft = minScrollX;
				else if (newLeft > maxScrollX)
					newLeft = maxScrollX;

				ContentsPanel.Left = newLeft;
			}
		}

		private void ContentsPanel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				this.dragStart = e.X;
				this.totalMoved = 0;
				this.wasScrolling = this.ScrollTimer.Enabled;

				this.dragging = true;
			}
		}

		private void ContentsPanel_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (this.dragging)
			{
				this.dragging = false;

				// Auto-scroll resumes in the drag's net direction. A zero net drag resumes
				// rightwards.
				this.scrollDir = (this.totalMoved < 0) ? -1 : 1;

				this.ScrollTimer.Enabled = this.wasScrolling;
			}
		}

		private void ScrollingPanel_SizeChanged(object sender, System.EventArgs e)
		{
			if (autosizing)
				updateSizing();
		}

		private void ScrollingPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{

		}
	}
}
