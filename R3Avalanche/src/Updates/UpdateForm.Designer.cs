namespace R3.Avalanche.Updates
{
    partial class UpdateForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private ComponentFactory.Krypton.Toolkit.KryptonButton installUpdatePackageOfflineButton;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel background;
        private ComponentFactory.Krypton.Toolkit.KryptonButton closeButton;
        private Avalanche.Controls.SmoothListBox updateListBox;
        private Avalanche.Controls.SmartLabel titleLabel;
        private ComponentFactory.Krypton.Toolkit.KryptonButton downloadAndInstallButton;
        private System.Windows.Forms.PictureBox busyAnimation;
        private System.Windows.Forms.Panel listArea;
        private ComponentFactory.Krypton.Toolkit.KryptonButton refreshUpdatesFromServerButton;
        private System.Windows.Forms.Panel refreshErrorPanel;
        private Avalanche.Controls.SmartLabel refreshErrorLabel;
        private Avalanche.Controls.SmartLabel refreshErrorDetailsLabel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel noUpdatesPanel;
        private Avalanche.Controls.SmartLabel smartLabel1;
        private Avalanche.Controls.SmartLabel smartLabel2;
        private System.Windows.Forms.PictureBox pictureBox2;
        private ComponentFactory.Krypton.Toolkit.KryptonButton installPackageButton;

        private ComponentFactory.Krypton.Toolkit.KryptonGroup renewMaintenancePanel;
        private Avalanche.Controls.SmartLabel maintenanceExpiredTitle;
        private Avalanche.Controls.SmartLabel smartLabel4;
        private ComponentFactory.Krypton.Toolkit.KryptonButton renewMaintenanceButton;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateForm));
            this.installUpdatePackageOfflineButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.background = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this.renewMaintenancePanel = new ComponentFactory.Krypton.Toolkit.KryptonGroup();
            this.smartLabel4 = new Avalanche.Controls.SmartLabel();
            this.maintenanceExpiredTitle = new Avalanche.Controls.SmartLabel();
            this.renewMaintenanceButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.titleLabel = new Avalanche.Controls.SmartLabel();
            this.refreshUpdatesFromServerButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.closeButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.downloadAndInstallButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.listArea = new System.Windows.Forms.Panel();
            this.noUpdatesPanel = new System.Windows.Forms.Panel();
            this.smartLabel1 = new Avalanche.Controls.SmartLabel();
            this.smartLabel2 = new Avalanche.Controls.SmartLabel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.refreshErrorPanel = new System.Windows.Forms.Panel();
            this.refreshErrorLabel = new Avalanche.Controls.SmartLabel();
            this.refreshErrorDetailsLabel = new Avalanche.Controls.SmartLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.busyAnimation = new System.Windows.Forms.PictureBox();
            this.updateListBox = new Avalanche.Controls.SmoothListBox();
            this.installPackageButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            ((System.ComponentModel.ISupportInitialize)(this.background)).BeginInit();
            this.background.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.renewMaintenancePanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.renewMaintenancePanel.Panel)).BeginInit();
            this.renewMaintenancePanel.Panel.SuspendLayout();
            this.renewMaintenancePanel.SuspendLayout();
            this.listArea.SuspendLayout();
            this.noUpdatesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.refreshErrorPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.busyAnimation)).BeginInit();
            this.SuspendLayout();
            // 
            // installUpdatePackageOfflineButton
            // 
            this.installUpdatePackageOfflineButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.installUpdatePackageOfflineButton.Location = new System.Drawing.Point(528, 379);
            this.installUpdatePackageOfflineButton.Name = "installUpdatePackageOfflineButton";
            this.installUpdatePackageOfflineButton.Size = new System.Drawing.Size(260, 48);
            this.installUpdatePackageOfflineButton.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.installUpdatePackageOfflineButton.TabIndex = 0;
            this.installUpdatePackageOfflineButton.Values.Image = global::R3.Avalanche.Update.UpdateResources.OpenFileIcon34x30;
            this.installUpdatePackageOfflineButton.Values.Text = "Install Update from File...";
            this.installUpdatePackageOfflineButton.Click += new System.EventHandler(this.installUpdatePackageOfflineButton_Click);
            // 
            // background
            // 
            this.background.Controls.Add(this.renewMaintenancePanel);
            this.background.Controls.Add(this.titleLabel);
            this.background.Controls.Add(this.refreshUpdatesFromServerButton);
            this.background.Controls.Add(this.closeButton);
            this.background.Controls.Add(this.downloadAndInstallButton);
            this.background.Controls.Add(this.installUpdatePackageOfflineButton);
            this.background.Controls.Add(this.listArea);
            this.background.Controls.Add(this.installPackageButton);
            this.background.Dock = System.Windows.Forms.DockStyle.Fill;
            this.background.Location = new System.Drawing.Point(0, 0);
            this.background.Name = "background";
            this.background.Size = new System.Drawing.Size(803, 497);
            this.background.TabIndex = 1;
            // 
            // renewMaintenancePanel
            // 
            this.renewMaintenancePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.renewMaintenancePanel.Location = new System.Drawing.Point(528, 127);
            this.renewMaintenancePanel.Name = "renewMaintenancePanel";
            // 
            // renewMaintenancePanel.Panel
            // 
            this.renewMaintenancePanel.Panel.Controls.Add(this.smartLabel4);
            this.renewMaintenancePanel.Panel.Controls.Add(this.maintenanceExpiredTitle);
            this.renewMaintenancePanel.Panel.Controls.Add(this.renewMaintenanceButton);
            this.renewMaintenancePanel.Size = new System.Drawing.Size(263, 227);
            this.renewMaintenancePanel.StateCommon.Back.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.renewMaintenancePanel.StateCommon.Border.Color1 = System.Drawing.Color.Red;
            this.renewMaintenancePanel.StateCommon.Border.DrawBorders = ((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders)((((ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Top | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Bottom)
            | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Left)
            | ComponentFactory.Krypton.Toolkit.PaletteDrawBorders.Right)));
            this.renewMaintenancePanel.StateCommon.Border.Rounding = 3;
            this.renewMaintenancePanel.TabIndex = 12;
            this.renewMaintenancePanel.Visible = false;
            // 
            // smartLabel4
            // 
            this.smartLabel4.BackColor = System.Drawing.Color.Transparent;
            this.smartLabel4.CustomFont = null;
            this.smartLabel4.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.smartLabel4.Location = new System.Drawing.Point(11, 60);
            this.smartLabel4.Name = "smartLabel4";
            this.smartLabel4.Size = new System.Drawing.Size(236, 109);
            this.smartLabel4.TabIndex = 0;
            this.smartLabel4.Text = "Contact Obnotix to renew your subscription.\r\n\r\nIf your subscription has been renewe" +
    "d, you can refresh your subscription now.";
            this.smartLabel4.UseCompatibleTextRendering = true;
            this.smartLabel4.WordWrap = true;
            // 
            // maintenanceExpiredTitle
            // 
            this.maintenanceExpiredTitle.BackColor = System.Drawing.Color.Transparent;
            this.maintenanceExpiredTitle.CustomFont = null;
            this.maintenanceExpiredTitle.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.maintenanceExpiredTitle.Location = new System.Drawing.Point(11, 14);
            this.maintenanceExpiredTitle.Name = "maintenanceExpiredTitle";
            this.maintenanceExpiredTitle.Size = new System.Drawing.Size(216, 39);
            this.maintenanceExpiredTitle.TabIndex = 0;
            this.maintenanceExpiredTitle.Text = "Your subscription period expired on 33rd September 2345.";
            this.maintenanceExpiredTitle.UseCompatibleTextRendering = true;
            this.maintenanceExpiredTitle.WordWrap = true;
            // 
            // renewMaintenanceButton
            // 
            this.renewMaintenanceButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.renewMaintenanceButton.Location = new System.Drawing.Point(11, 174);
            this.renewMaintenanceButton.Name = "renewMaintenanceButton";
            this.renewMaintenanceButton.Size = new System.Drawing.Size(236, 38);
            this.renewMaintenanceButton.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.renewMaintenanceButton.TabIndex = 3;
            this.renewMaintenanceButton.Values.Image = global::R3.Avalanche.Update.UpdateResources.ReplayInject;
            this.renewMaintenanceButton.Values.Text = "Refresh Subscription";
            this.renewMaintenanceButton.Click += new System.EventHandler(this.renewMaintenanceButton_Click);
            // 
            // titleLabel
            // 
            this.titleLabel.BackColor = System.Drawing.Color.Transparent;
            this.titleLabel.CustomFont = null;
            this.titleLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(50)))), ((int)(((byte)(120)))));
            this.titleLabel.Location = new System.Drawing.Point(18, 32);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(346, 32);
            this.titleLabel.TabIndex = 6;
            this.titleLabel.Text = "Select an update to download and install";
            this.titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.titleLabel.UseCompatibleTextRendering = true;
            // 
            // refreshUpdatesFromServerButton
            // 
            this.refreshUpdatesFromServerButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshUpdatesFromServerButton.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.LowProfile;
            this.refreshUpdatesFromServerButton.Location = new System.Drawing.Point(487, 33);
            this.refreshUpdatesFromServerButton.Name = "refreshUpdatesFromServerButton";
            this.refreshUpdatesFromServerButton.Size = new System.Drawing.Size(27, 27);
            this.refreshUpdatesFromServerButton.StateCommon.Content.Padding = new System.Windows.Forms.Padding(-4, -4, -4, -4);
            this.refreshUpdatesFromServerButton.TabIndex = 5;
            this.refreshUpdatesFromServerButton.Values.Image = global::R3.Avalanche.Update.UpdateResources.ReplayInject;
            this.refreshUpdatesFromServerButton.Values.Text = "";
            this.refreshUpdatesFromServerButton.Visible = false;
            this.refreshUpdatesFromServerButton.Click += new System.EventHandler(this.refreshUpdatesFromServerButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Location = new System.Drawing.Point(528, 433);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(260, 48);
            this.closeButton.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.closeButton.TabIndex = 3;
            this.closeButton.Values.Image = global::R3.Avalanche.Update.UpdateResources.DeleteIconFlat16;
            this.closeButton.Values.Text = "Close";
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // downloadAndInstallButton
            // 
            this.downloadAndInstallButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.downloadAndInstallButton.Location = new System.Drawing.Point(528, 66);
            this.downloadAndInstallButton.Name = "downloadAndInstallButton";
            this.downloadAndInstallButton.Size = new System.Drawing.Size(260, 48);
            this.downloadAndInstallButton.StateCommon.Content.AdjacentGap = 4;
            this.downloadAndInstallButton.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.downloadAndInstallButton.TabIndex = 2;
            this.downloadAndInstallButton.Values.Image = global::R3.Avalanche.Update.UpdateResources.ConnectToServer;
            this.downloadAndInstallButton.Values.Text = "Download and Install";
            this.downloadAndInstallButton.Click += new System.EventHandler(this.downloadAndInstallButton_Click);
            // 
            // listArea
            // 
            this.listArea.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listArea.BackColor = System.Drawing.Color.White;
            this.listArea.Controls.Add(this.noUpdatesPanel);
            this.listArea.Controls.Add(this.refreshErrorPanel);
            this.listArea.Controls.Add(this.busyAnimation);
            this.listArea.Controls.Add(this.updateListBox);
            this.listArea.Location = new System.Drawing.Point(16, 66);
            this.listArea.Name = "listArea";
            this.listArea.Size = new System.Drawing.Size(498, 415);
            this.listArea.TabIndex = 9;
            // 
            // noUpdatesPanel
            // 
            this.noUpdatesPanel.Controls.Add(this.smartLabel1);
            this.noUpdatesPanel.Controls.Add(this.smartLabel2);
            this.noUpdatesPanel.Controls.Add(this.pictureBox2);
            this.noUpdatesPanel.Location = new System.Drawing.Point(10, 11);
            this.noUpdatesPanel.Name = "noUpdatesPanel";
            this.noUpdatesPanel.Size = new System.Drawing.Size(476, 113);
            this.noUpdatesPanel.TabIndex = 10;
            this.noUpdatesPanel.Visible = false;
            // 
            // smartLabel1
            // 
            this.smartLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.smartLabel1.CustomFont = null;
            this.smartLabel1.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.smartLabel1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(50)))), ((int)(((byte)(120)))));
            this.smartLabel1.Location = new System.Drawing.Point(39, 4);
            this.smartLabel1.Name = "smartLabel1";
            this.smartLabel1.Size = new System.Drawing.Size(422, 21);
            this.smartLabel1.TabIndex = 10;
            this.smartLabel1.Text = "Your software is up to date.";
            this.smartLabel1.UseCompatibleTextRendering = true;
            // 
            // smartLabel2
            // 
            this.smartLabel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.smartLabel2.CustomFont = null;
            this.smartLabel2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.smartLabel2.ForeColor = System.Drawing.Color.Gray;
            this.smartLabel2.Location = new System.Drawing.Point(40, 27);
            this.smartLabel2.Name = "smartLabel2";
            this.smartLabel2.Size = new System.Drawing.Size(342, 73);
            this.smartLabel2.TabIndex = 10;
            this.smartLabel2.Text = "For information on purchasing other products from Obnotix, please visit www.avali" +
    "as.com";
            this.smartLabel2.UseCompatibleTextRendering = true;
            this.smartLabel2.WordWrap = true;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox2.Image = global::R3.Avalanche.Update.UpdateResources.TickMarker;
            this.pictureBox2.Location = new System.Drawing.Point(9, 3);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(23, 23);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox2.TabIndex = 9;
            this.pictureBox2.TabStop = false;
            // 
            // refreshErrorPanel
            // 
            this.refreshErrorPanel.Controls.Add(this.refreshErrorLabel);
            this.refreshErrorPanel.Controls.Add(this.refreshErrorDetailsLabel);
            this.refreshErrorPanel.Controls.Add(this.pictureBox1);
            this.refreshErrorPanel.Location = new System.Drawing.Point(10, 11);
            this.refreshErrorPanel.Name = "refreshErrorPanel";
            this.refreshErrorPanel.Size = new System.Drawing.Size(468, 113);
            this.refreshErrorPanel.TabIndex = 9;
            this.refreshErrorPanel.Visible = false;
            // 
            // refreshErrorLabel
            // 
            this.refreshErrorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshErrorLabel.CustomFont = null;
            this.refreshErrorLabel.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.refreshErrorLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(50)))), ((int)(((byte)(120)))));
            this.refreshErrorLabel.Location = new System.Drawing.Point(39, 4);
            this.refreshErrorLabel.Name = "refreshErrorLabel";
            this.refreshErrorLabel.Size = new System.Drawing.Size(414, 21);
            this.refreshErrorLabel.TabIndex = 10;
            this.refreshErrorLabel.Text = "There was a problem retrieving software update information:";
            this.refreshErrorLabel.UseCompatibleTextRendering = true;
            // 
            // refreshErrorDetailsLabel
            // 
            this.refreshErrorDetailsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshErrorDetailsLabel.CustomFont = null;
            this.refreshErrorDetailsLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.refreshErrorDetailsLabel.ForeColor = System.Drawing.Color.Gray;
            this.refreshErrorDetailsLabel.Location = new System.Drawing.Point(40, 27);
            this.refreshErrorDetailsLabel.Name = "refreshErrorDetailsLabel";
            this.refreshErrorDetailsLabel.Size = new System.Drawing.Size(414, 73);
            this.refreshErrorDetailsLabel.TabIndex = 10;
            this.refreshErrorDetailsLabel.Text = "Details";
            this.refreshErrorDetailsLabel.UseCompatibleTextRendering = true;
            this.refreshErrorDetailsLabel.WordWrap = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = global::R3.Avalanche.Update.UpdateResources.AlertIcon;
            this.pictureBox1.Location = new System.Drawing.Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(30, 40);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 9;
            this.pictureBox1.TabStop = false;
            // 
            // busyAnimation
            // 
            this.busyAnimation.BackColor = System.Drawing.Color.Transparent;
            this.busyAnimation.Image = global::R3.Avalanche.Update.UpdateResources.busy_on_white_24x24;
            this.busyAnimation.Location = new System.Drawing.Point(14, 14);
            this.busyAnimation.Name = "busyAnimation";
            this.busyAnimation.Size = new System.Drawing.Size(24, 24);
            this.busyAnimation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.busyAnimation.TabIndex = 7;
            this.busyAnimation.TabStop = false;
            this.busyAnimation.Visible = false;
            // 
            // updateListBox
            // 
            this.updateListBox.BackColor = System.Drawing.Color.White;
            this.updateListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.updateListBox.CurrentScrollTopLeft = new System.Drawing.Point(0, 0);
            this.updateListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.updateListBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.updateListBox.FocusRectangleColor = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(228)))), ((int)(((byte)(242)))));
            this.updateListBox.ItemHeight = 16;
            this.updateListBox.Location = new System.Drawing.Point(0, 0);
            this.updateListBox.Name = "updateListBox";
            this.updateListBox.ScrollAlwaysVisible = false;
            this.updateListBox.SelectionMode = System.Windows.Forms.SelectionMode.One;
            this.updateListBox.Size = new System.Drawing.Size(498, 415);
            this.updateListBox.TabIndex = 1;
            this.updateListBox.TopIndex = -1;
            this.updateListBox.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.updateListBox_MeasureItem);
            this.updateListBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.updateListBox_DrawItem);
            this.updateListBox.SelectedIndexChanged += new System.EventHandler(this.updateListBox_SelectedIndexChanged);
            // 
            // installPackageButton
            // 
            this.installPackageButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.installPackageButton.Location = new System.Drawing.Point(528, 66);
            this.installPackageButton.Name = "installPackageButton";
            this.installPackageButton.Size = new System.Drawing.Size(260, 48);
            this.installPackageButton.StateCommon.Content.AdjacentGap = 4;
            this.installPackageButton.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.installPackageButton.TabIndex = 10;
            this.installPackageButton.Values.Image = global::R3.Avalanche.Update.UpdateResources.ConnectToServer;
            this.installPackageButton.Values.Text = "Install Update";
            this.installPackageButton.Click += new System.EventHandler(this.installPackageButton_Click);
            // 
            // UpdateForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(803, 497);
            this.Controls.Add(this.background);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(762, 505);
            this.Name = "UpdateForm";
            this.Text = "Software Updates";
            this.Shown += new System.EventHandler(this.UpdateForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.background)).EndInit();
            this.background.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.renewMaintenancePanel.Panel)).EndInit();
            this.renewMaintenancePanel.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.renewMaintenancePanel)).EndInit();
            this.renewMaintenancePanel.ResumeLayout(false);
            this.listArea.ResumeLayout(false);
            this.listArea.PerformLayout();
            this.noUpdatesPanel.ResumeLayout(false);
            this.noUpdatesPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.refreshErrorPanel.ResumeLayout(false);
            this.refreshErrorPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.busyAnimation)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
