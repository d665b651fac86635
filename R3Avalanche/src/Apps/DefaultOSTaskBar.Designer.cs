using System;
using System.Drawing;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

using R3.Avalanche.Plugin;
using R3.Avalanche.Types;
using R3.Avalanche.Controls;
using R3.Avalanche.SimApp;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps {	
	public partial class DefaultOSTaskBar : UserControl, IAppWindowsListUI {
		private ImageList AppIcons;
		private System.ComponentModel.IContainer components;

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefaultOSTaskBar));
			this.AppIcons = new System.Windows.Forms.ImageList(this.components);
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.buttonPanel = new System.Windows.Forms.TableLayoutPanel();
			this.appMenu = new KryptonContextMenu();
			this.appMenuItems = new KryptonContextMenuItems();
			this.restoreMenuItem = new KryptonContextMenuItem();
			this.moveMenuItem = new KryptonContextMenuItem();
			this.maximizeMenuItem = new KryptonContextMenuItem();
			this.minimizeMenuItem = new KryptonContextMenuItem();
			this.appMenuSeparator1 = new KryptonContextMenuSeparator();
			this.closeMenuItem = new KryptonContextMenuItem();
			this.appButtonSkin = new R3.Avalanche.Controls.ButtonSkin();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// AppIcons
			// 
			this.AppIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("AppIcons.ImageStream")));
			this.AppIcons.TransparentColor = System.Drawing.Color.Transparent;
			this.AppIcons.Images.SetKeyName(0, "");
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Right;
			this.pictureBox1.Image = R3.Avalanche.SimApp.SimAppResources.TaskBarToSysTrayGap;
			this.pictureBox1.Location = new System.Drawing.Point(742, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(3, 41);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			// 
			// buttonPanel
			// 
			this.buttonPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.buttonPanel.BackgroundImage = R3.Avalanche.SimApp.SimAppResources.TaskBarTile;
			this.buttonPanel.ColumnCount = 6;
			this.buttonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.buttonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.buttonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.buttonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.buttonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.buttonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.buttonPanel.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonPanel.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.AddColumns;
			this.buttonPanel.Location = new System.Drawing.Point(0, -3);
			this.buttonPanel.Margin = new System.Windows.Forms.Padding(0);
			this.buttonPanel.Name = "buttonPanel";
			this.buttonPanel.RowCount = 1;
			this.buttonPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.buttonPanel.Size = new System.Drawing.Size(742, 44);
			this.buttonPanel.TabIndex = 3;
			// 
			// appMenu
			// 
			this.appMenu.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
			this.appMenuItems});
			// 
			// appMenuItems
			// 
			this.appMenuItems.Items.AddRange(new ComponentFactory.Krypton.Toolkit.KryptonContextMenuItemBase[] {
			this.restoreMenuItem,
			this.moveMenuItem,
			this.maximizeMenuItem,
			this.minimizeMenuItem,
			this.appMenuSeparator1,
			this.closeMenuItem});
			// 
			// restoreMenuItem
			// 
			this.restoreMenuItem.Text = "Restore";
			this.restoreMenuItem.Click += new System.EventHandler(this.restoreMenuItem_Click);
			// 
			// moveMenuItem
			// 
			this.moveMenuItem.Enabled = false;
			this.moveMenuItem.Text = "Move";
			// 
			// maximizeMenuItem
			// 
			this.maximizeMenuItem.Text = "Maximize";
			this.maximizeMenuItem.Click += new System.EventHandler(this.maximizeMenuItem_Click);
			// 
			// minimizeMenuItem
			// 
			this.minimizeMenuItem.Text = "Minimize";
			this.minimizeMenuItem.Click += new System.EventHandler(this.minimizeMenuItem_Click);
			// 
			// closeMenuItem
			// 
			this.closeMenuItem.ShortcutKeyDisplayString = "Alt+F4";
			this.closeMenuItem.Text = "Close";
			this.closeMenuItem.Click += new System.EventHandler(this.closeMenuItem_Click);
			// 
			// appButtonSkin
			// 
			this.appButtonSkin.BottomBorder = 6;
			this.appButtonSkin.DisabledImage = null;
			this.appButtonSkin.DownImage = R3.Avalanche.SimApp.SimAppResources.TaskBarAppButton_Down;
			this.appButtonSkin.FocusImage = R3.Avalanche.SimApp.SimAppResources.TaskBarAppButton_Focus;
			this.appButtonSkin.LeftBorder = 6;
			this.appButtonSkin.OverImage = R3.Avalanche.SimApp.SimAppResources.TaskBarAppButton_Over;
			this.appButtonSkin.RightBorder = 6;
			this.appButtonSkin.TopBorder = 6;
			this.appButtonSkin.UpImage = R3.Avalanche.SimApp.SimAppResources.TaskBarAppButton_Normal;
			// 
			// DefaultOSTaskBar
			// 
			this.BackgroundImage = R3.Avalanche.SimApp.SimAppResources.TaskBarTile;
			this.Controls.Add(this.buttonPanel);
			this.Controls.Add(this.pictureBox1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.Location = new System.Drawing.Point(348, 638);
			this.Margin = new Padding(0);
			this.Name = "DefaultOSTaskBar";
			this.Size = new System.Drawing.Size(745, 41);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
