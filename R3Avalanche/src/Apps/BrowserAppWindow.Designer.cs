using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ExtendedWebBrowser2;
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.SimApp;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps
{
  partial class BrowserAppWindow
  {
    #region Component Designer generated code
    private StatusStrip iExplorerStatusStrip;
    private MenuStrip mainMenuStrip;
    private ToolStripMenuItem fileMainMenuItem;
    private ToolStripMenuItem editMainMenuItem;
    private ToolStripMenuItem viewMainMenuItem;
    private ToolStripMenuItem favoritesMainMenuItem;
    private ToolStripMenuItem toolsMainMenuItem;
    private ToolStripMenuItem helpMainMenuItem;
    private ToolStripMenuItem newWindowSubMenuItem;
    private ToolStripMenuItem newTabSubMenuItem;
    private ToolStripMenuItem openSubMenuItem;
    private ToolStripMenuItem saveAsSubMenuItem;
    private ToolStripMenuItem closeTabSubMenuItem;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripMenuItem pageSetupSubMenuItem;
    private ToolStripMenuItem printSubMenuItem;
    private ToolStripMenuItem printPreviewSubMenuItem;
    private ToolStripMenuItem sendSubMenuItem;
    private ToolStripMenuItem importAndExportSubMenuItem;
    private ToolStripMenuItem propertiesSubMenuItem;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripMenuItem workOfflineSubMenuItem;
    private ToolStripMenuItem exitSubMenuItem;
    private ToolStripMenuItem cutSubMenuItem;
    private ToolStripMenuItem copySubMenuItem;
    private ToolStripMenuItem pasteSubMenuItem;
    private ToolStripMenuItem selectAllSubMenuItem;
    private ToolStripMenuItem findOnThisPageSubMenuItem;
    private ToolStripMenuItem toolbarToolStripMenuItem;
    private ToolStripMenuItem statusBarSubMenuItem;
    private ToolStripMenuItem quickTabsSubMenuItem;
    private ToolStripMenuItem explorerBarSubMenuItem;
    private ToolStripSeparator toolStripSeparator5;
    private ToolStripMenuItem goToSubMenuItem;
    private ToolStripMenuItem stopSubMenuItem;
    private ToolStripMenuItem refreshSubMenuItem;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripMenuItem textSizeSubMenuItem;
    private ToolStripMenuItem encodingSubMenuItem;
    private ToolStripMenuItem addToFavoritesSubMenuItem;
    private ToolStripMenuItem addTabGroupToFavoritesSubMenuItem;
    private ToolStripSeparator toolStripSeparator6;
    private ToolStripMenuItem organizeFavoritesSubMenuItem;
    private ToolStripMenuItem deleteBrowserHistorySubMenuItem;
    private ToolStripMenuItem popUpBlockerSubMenuItem;
    private ToolStripMenuItem phishingFilterSubMenuItem;
    private ToolStripMenuItem manageAddonsSubMenuItem;
    private ToolStripSeparator toolStripSeparator8;
    private ToolStripMenuItem windowsUpdateSubMenuItem;
    private ToolStripSeparator toolStripSeparator7;
    private ToolStripMenuItem windowsMessengerSubMenuItem;
    private ToolStripMenuItem sunJavaConsoleSubMenuItem;
    private ToolStripSeparator toolStripSeparator9;
    private ToolStripMenuItem internetOptionsSubMenuItem;
    private ToolStripMenuItem contentAndIndexSubMenuItem;
    private ToolStripSeparator toolStripSeparator10;
    private ToolStripMenuItem aboutInternetExplorerSubMenuItem;
    private KryptonButton backButton;
    private KryptonButton stopLoadingButton;
    private KryptonButton forwardButton;
    private KryptonButton homeButton;
    private KryptonButton reloadButton;
    private KryptonPanel urlPanel;
    private KryptonTextBox urlComboBox;
    private System.Windows.Forms.Label simulationWarning;
    private KryptonPanel navigationToolbarPanel;
    protected ExtendedWebBrowser iExplorerPageWindow;
    private KryptonPanel webPageControlPanel;
    private KryptonPanel browsingPanel;
    private KryptonBorderEdge webPageSeparator;
    private FlowLayoutPanel bookmarksBar;
    private ListBox popupResultsList;
    private PictureBox loadingAnimation;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(BrowserAppWindow));
      this.iExplorerStatusStrip = new System.Windows.Forms.StatusStrip();
      this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
      this.fileMainMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.newWindowSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.newTabSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.openSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.saveAsSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.closeTabSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.pageSetupSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.printSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.printPreviewSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
      this.sendSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.importAndExportSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
      this.propertiesSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.workOfflineSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.exitSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.editMainMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.cutSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.copySubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.pasteSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.selectAllSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.findOnThisPageSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.viewMainMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolbarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.statusBarSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.quickTabsSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.explorerBarSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
      this.goToSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.stopSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.refreshSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
      this.textSizeSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.encodingSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.favoritesMainMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.addToFavoritesSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.addTabGroupToFavoritesSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
      this.organizeFavoritesSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolsMainMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.deleteBrowserHistorySubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.popUpBlockerSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.phishingFilterSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.manageAddonsSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
      this.windowsUpdateSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
      this.windowsMessengerSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.sunJavaConsoleSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
      this.internetOptionsSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.helpMainMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.contentAndIndexSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
      this.aboutInternetExplorerSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.simulationWarning = new System.Windows.Forms.Label();
      this.homeButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.reloadButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.stopLoadingButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.forwardButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.backButton = new ComponentFactory.Krypton.Toolkit.KryptonButton();
      this.urlPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
      this.loadingAnimation = new System.Windows.Forms.PictureBox();
      this.bookmarksBar = new System.Windows.Forms.FlowLayoutPanel();
      this.webPageSeparator = new ComponentFactory.Krypton.Toolkit.KryptonBorderEdge();
      this.urlComboBox = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
      this.navigationToolbarPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
      this.iExplorerPageWindow = new ExtendedWebBrowser();
      this.webPageControlPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
      this.browsingPanel = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
      this.popupResultsList = new System.Windows.Forms.ListBox();
      this.mainMenuStrip.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.urlPanel)).BeginInit();
      this.urlPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.loadingAnimation)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.navigationToolbarPanel)).BeginInit();
      this.navigationToolbarPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.webPageControlPanel)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.browsingPanel)).BeginInit();
      this.browsingPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // iExplorerStatusStrip
      // 
      this.iExplorerStatusStrip.Location = new System.Drawing.Point(0, 543);
      this.iExplorerStatusStrip.Name = "iExplorerStatusStrip";
      this.iExplorerStatusStrip.Size = new System.Drawing.Size(755, 22);
      this.iExplorerStatusStrip.TabIndex = 1;
      this.iExplorerStatusStrip.Text = "statusStrip1";
      this.iExplorerStatusStrip.Visible = false;
      // 
      // mainMenuStrip
      // 
      this.mainMenuStrip.Font = new System.Drawing.Font("Segoe UI", 9F);
      this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMainMenuItem,
            this.editMainMenuItem,
            this.viewMainMenuItem,
            this.favoritesMainMenuItem,
            this.toolsMainMenuItem,
            this.helpMainMenuItem});
      this.mainMenuStrip.Location = new System.Drawing.Point(0, 0);
      this.mainMenuStrip.Name = "mainMenuStrip";
      this.mainMenuStrip.Size = new System.Drawing.Size(755, 24);
      this.mainMenuStrip.TabIndex = 2;
      this.mainMenuStrip.Text = "Main Menu";
      this.mainMenuStrip.Visible = false;
      // 
      // fileMainMenuItem
      // 
      this.fileMainMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newWindowSubMenuItem,
            this.newTabSubMenuItem,
            this.openSubMenuItem,
            this.saveAsSubMenuItem,
            this.closeTabSubMenuItem,
            this.toolStripSeparator1,
            this.pageSetupSubMenuItem,
            this.printSubMenuItem,
            this.printPreviewSubMenuItem,
            this.toolStripSeparator2,
            this.sendSubMenuItem,
            this.importAndExportSubMenuItem,
            this.toolStripSeparator3,
            this.propertiesSubMenuItem,
            this.workOfflineSubMenuItem,
            this.exitSubMenuItem});
      this.fileMainMenuItem.Name = "fileMainMenuItem";
      this.fileMainMenuItem.ShortcutKeyDisplayString = "F";
      this.fileMainMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F)));
      this.fileMainMenuItem.Size = new System.Drawing.Size(37, 20);
      this.fileMainMenuItem.Text = "File";
      // 
      // newWindowSubMenuItem
      // 
      this.newWindowSubMenuItem.Name = "newWindowSubMenuItem";
      this.newWindowSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.newWindowSubMenuItem.Text = "New Window";
      // 
      // newTabSubMenuItem
      // 
      this.newTabSubMenuItem.Name = "newTabSubMenuItem";
      this.newTabSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.newTabSubMenuItem.Text = "New Tab";
      // 
      // openSubMenuItem
      // 
      this.openSubMenuItem.Name = "openSubMenuItem";
      this.openSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.openSubMenuItem.Text = "Open...";
      // 
      // saveAsSubMenuItem
      // 
      this.saveAsSubMenuItem.Name = "saveAsSubMenuItem";
      this.saveAsSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.saveAsSubMenuItem.Text = "Save as...";
      // 
      // closeTabSubMenuItem
      // 
      this.closeTabSubMenuItem.Name = "closeTabSubMenuItem";
      this.closeTabSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.closeTabSubMenuItem.Text = "Close Tab";
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(175, 6);
      // 
      // pageSetupSubMenuItem
      // 
      this.pageSetupSubMenuItem.Name = "pageSetupSubMenuItem";
      this.pageSetupSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.pageSetupSubMenuItem.Text = "Page Setup";
      // 
      // printSubMenuItem
      // 
      this.printSubMenuItem.Name = "printSubMenuItem";
      this.printSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.printSubMenuItem.Text = "Print...";
      // 
      // printPreviewSubMenuItem
      // 
      this.printPreviewSubMenuItem.Name = "printPreviewSubMenuItem";
      this.printPreviewSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.printPreviewSubMenuItem.Text = "Print Preview...";
      // 
      // toolStripSeparator2
      // 
      this.toolStripSeparator2.Name = "toolStripSeparator2";
      this.toolStripSeparator2.Size = new System.Drawing.Size(175, 6);
      // 
      // sendSubMenuItem
      // 
      this.sendSubMenuItem.Name = "sendSubMenuItem";
      this.sendSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.sendSubMenuItem.Text = "Send";
      // 
      // importAndExportSubMenuItem
      // 
      this.importAndExportSubMenuItem.Name = "importAndExportSubMenuItem";
      this.importAndExportSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.importAndExportSubMenuItem.Text = "Import and Export...";
      // 
      // toolStripSeparator3
      // 
      this.toolStripSeparator3.Name = "toolStripSeparator3";
      this.toolStripSeparator3.Size = new System.Drawing.Size(175, 6);
      // 
      // propertiesSubMenuItem
      // 
      this.propertiesSubMenuItem.Name = "propertiesSubMenuItem";
      this.propertiesSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.propertiesSubMenuItem.Text = "Properties";
      // 
      // workOfflineSubMenuItem
      // 
      this.workOfflineSubMenuItem.Name = "workOfflineSubMenuItem";
      this.workOfflineSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.workOfflineSubMenuItem.Text = "Work Offline";
      // 
      // exitSubMenuItem
      // 
      this.exitSubMenuItem.Name = "exitSubMenuItem";
      this.exitSubMenuItem.Size = new System.Drawing.Size(178, 22);
      this.exitSubMenuItem.Text = "Exit";
      this.exitSubMenuItem.Click += new System.EventHandler(this.exitSubMenuItem_Click);
      // 
      // editMainMenuItem
      // 
      this.editMainMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cutSubMenuItem,
            this.copySubMenuItem,
            this.pasteSubMenuItem,
            this.selectAllSubMenuItem,
            this.findOnThisPageSubMenuItem});
      this.editMainMenuItem.Name = "editMainMenuItem";
      this.editMainMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.E)));
      this.editMainMenuItem.Size = new System.Drawing.Size(39, 20);
      this.editMainMenuItem.Text = "Edit";
      // 
      // cutSubMenuItem
      // 
      this.cutSubMenuItem.Enabled = false;
      this.cutSubMenuItem.Name = "cutSubMenuItem";
      this.cutSubMenuItem.Size = new System.Drawing.Size(174, 22);
      this.cutSubMenuItem.Text = "Cut";
      // 
      // copySubMenuItem
      // 
      this.copySubMenuItem.Enabled = false;
      this.copySubMenuItem.Name = "copySubMenuItem";
      this.copySubMenuItem.Size = new System.Drawing.Size(174, 22);
      this.copySubMenuItem.Text = "Copy";
      // 
      // pasteSubMenuItem
      // 
      this.pasteSubMenuItem.Enabled = false;
      this.pasteSubMenuItem.Name = "pasteSubMenuItem";
      this.pasteSubMenuItem.Size = new System.Drawing.Size(174, 22);
      this.pasteSubMenuItem.Text = "Paste";
      // 
      // selectAllSubMenuItem
      // 
      this.selectAllSubMenuItem.Name = "selectAllSubMenuItem";
      this.selectAllSubMenuItem.Size = new System.Drawing.Size(174, 22);
      this.selectAllSubMenuItem.Text = "Select All";
      // 
      // findOnThisPageSubMenuItem
      // 
      this.findOnThisPageSubMenuItem.Name = "findOnThisPageSubMenuItem";
      this.findOnThisPageSubMenuItem.Size = new System.Drawing.Size(174, 22);
      this.findOnThisPageSubMenuItem.Text = "Find on this Page...";
      // 
      // viewMainMenuItem
      // 
      this.viewMainMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolbarToolStripMenuItem,
            this.statusBarSubMenuItem,
            this.quickTabsSubMenuItem,
            this.explorerBarSubMenuItem,
            this.toolStripSeparator5,
            this.goToSubMenuItem,
            this.stopSubMenuItem,
            this.refreshSubMenuItem,
            this.toolStripSeparator4,
            this.textSizeSubMenuItem,
            this.encodingSubMenuItem});
      this.viewMainMenuItem.Name = "viewMainMenuItem";
      this.viewMainMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.V)));
      this.viewMainMenuItem.Size = new System.Drawing.Size(44, 20);
      this.viewMainMenuItem.Text = "View";
      // 
      // toolbarToolStripMenuItem
      // 
      this.toolbarToolStripMenuItem.Name = "toolbarToolStripMenuItem";
      this.toolbarToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
      this.toolbarToolStripMenuItem.Text = "Toolbar";
      // 
      // statusBarSubMenuItem
      // 
      this.statusBarSubMenuItem.Name = "statusBarSubMenuItem";
      this.statusBarSubMenuItem.Size = new System.Drawing.Size(136, 22);
      this.statusBarSubMenuItem.Text = "Status Bar";
      // 
      // quickTabsSubMenuItem
      // 
      this.quickTabsSubMenuItem.Name = "quickTabsSubMenuItem";
      this.quickTabsSubMenuItem.Size = new System.Drawing.Size(136, 22);
      this.quickTabsSubMenuItem.Text = "Quick Tabs";
      // 
      // explorerBarSubMenuItem
      // 
      this.explorerBarSubMenuItem.Name = "explorerBarSubMenuItem";
      this.explorerBarSubMenuItem.Size = new System.Drawing.Size(136, 22);
      this.explorerBarSubMenuItem.Text = "Explorer Bar";
      // 
      // toolStripSeparator5
      // 
      this.toolStripSeparator5.Name = "toolStripSeparator5";
      this.toolStripSeparator5.Size = new System.Drawing.Size(133, 6);
      // 
      // goToSubMenuItem
      // 
      this.goToSubMenuItem.Name = "goToSubMenuItem";
      this.goToSubMenuItem.Size = new System.Drawing.Size(136, 22);
      this.goToSubMenuItem.Text = "Go To";
      // 
      // stopSubMenuItem
      // 
      this.stopSubMenuItem.Name = "stopSubMenuItem";
      this.stopSubMenuItem.Size = new System.Drawing.Size(136, 22);
      this.stopSubMenuItem.Text = "Stop";
      // 
      // refreshSubMenuItem
      // 
      this.refreshSubMenuItem.Name = "refreshSubMenuItem";
      this.refreshSubMenuItem.Size = new System.Drawing.Size(136, 22);
      this.refreshSubMenuItem.Text = "Refresh";
      // 
      // toolStripSeparator4
      // 
      this.toolStripSeparator4.Name = "toolStripSeparator4";
      this.toolStripSeparator4.Size = new System.Drawing.Size(133, 6);
      // 
      // textSizeSubMenuItem
      // 
      this.textSizeSubMenuItem.Name = "textSizeSubMenuItem";
      this.textSizeSubMenuItem.Size = new System.Drawing.Size(136, 22);
      this.textSizeSubMenuItem.Text = "Text Size";
      // 
      // encodingSubMenuItem
      // 
      this.encodingSubMenuItem.Name = "encodingSubMenuItem";
      this.encodingSubMenuItem.Size = new System.Drawing.Size(136, 22);
      this.encodingSubMenuItem.Text = "Encoding";
      // 
      // favoritesMainMenuItem
      // 
      this.favoritesMainMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToFavoritesSubMenuItem,
            this.addTabGroupToFavoritesSubMenuItem,
            this.toolStripSeparator6,
            this.organizeFavoritesSubMenuItem});
      this.favoritesMainMenuItem.Name = "favoritesMainMenuItem";
      this.favoritesMainMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.A)));
      this.favoritesMainMenuItem.Size = new System.Drawing.Size(66, 20);
      this.favoritesMainMenuItem.Text = "Favorites";
      // 
      // addToFavoritesSubMenuItem
      // 
      this.addToFavoritesSubMenuItem.Name = "addToFavoritesSubMenuItem";
      this.addToFavoritesSubMenuItem.Size = new System.Drawing.Size(228, 22);
      this.addToFavoritesSubMenuItem.Text = "Add to Favorites...";
      // 
      // addTabGroupToFavoritesSubMenuItem
      // 
      this.addTabGroupToFavoritesSubMenuItem.Name = "addTabGroupToFavoritesSubMenuItem";
      this.addTabGroupToFavoritesSubMenuItem.Size = new System.Drawing.Size(228, 22);
      this.addTabGroupToFavoritesSubMenuItem.Text = "Add Tab Group to Favorites...";
      // 
      // toolStripSeparator6
      // 
      this.toolStripSeparator6.Name = "toolStripSeparator6";
      this.toolStripSeparator6.Size = new System.Drawing.Size(225, 6);
      // 
      // organizeFavoritesSubMenuItem
      // 
      this.organizeFavoritesSubMenuItem.Name = "organizeFavoritesSubMenuItem";
      this.organizeFavoritesSubMenuItem.Size = new System.Drawing.Size(228, 22);
      this.organizeFavoritesSubMenuItem.Text = "Organize Favorites";
      // 
      // toolsMainMenuItem
      // 
      this.toolsMainMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteBrowserHistorySubMenuItem,
            this.popUpBlockerSubMenuItem,
            this.phishingFilterSubMenuItem,
            this.manageAddonsSubMenuItem,
            this.toolStripSeparator8,
            this.windowsUpdateSubMenuItem,
            this.toolStripSeparator7,
            this.windowsMessengerSubMenuItem,
            this.sunJavaConsoleSubMenuItem,
            this.toolStripSeparator9,
            this.internetOptionsSubMenuItem});
      this.toolsMainMenuItem.Name = "toolsMainMenuItem";
      this.toolsMainMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.T)));
      this.toolsMainMenuItem.Size = new System.Drawing.Size(48, 20);
      this.toolsMainMenuItem.Text = "Tools";
      // 
      // deleteBrowserHistorySubMenuItem
      // 
      this.deleteBrowserHistorySubMenuItem.Name = "deleteBrowserHistorySubMenuItem";
      this.deleteBrowserHistorySubMenuItem.Size = new System.Drawing.Size(193, 22);
      this.deleteBrowserHistorySubMenuItem.Text = "Delete Browser History";
      // 
      // popUpBlockerSubMenuItem
      // 
      this.popUpBlockerSubMenuItem.Name = "popUpBlockerSubMenuItem";
      this.popUpBlockerSubMenuItem.Size = new System.Drawing.Size(193, 22);
      this.popUpBlockerSubMenuItem.Text = "Pop-up Blocker";
      // 
      // phishingFilterSubMenuItem
      // 
      this.phishingFilterSubMenuItem.Name = "phishingFilterSubMenuItem";
      this.phishingFilterSubMenuItem.Size = new System.Drawing.Size(193, 22);
      this.phishingFilterSubMenuItem.Text = "Phishing Filter";
      // 
      // manageAddonsSubMenuItem
      // 
      this.manageAddonsSubMenuItem.Name = "manageAddonsSubMenuItem";
      this.manageAddonsSubMenuItem.Size = new System.Drawing.Size(193, 22);
      this.manageAddonsSubMenuItem.Text = "Manage Add-ons";
      // 
      // toolStripSeparator8
      // 
      this.toolStripSeparator8.Name = "toolStripSeparator8";
      this.toolStripSeparator8.Size = new System.Drawing.Size(190, 6);
      // 
      // windowsUpdateSubMenuItem
      // 
      this.windowsUpdateSubMenuItem.Name = "windowsUpdateSubMenuItem";
      this.windowsUpdateSubMenuItem.Size = new System.Drawing.Size(193, 22);
      this.windowsUpdateSubMenuItem.Text = "Windows Update";
      // 
      // toolStripSeparator7
      // 
      this.toolStripSeparator7.Name = "toolStripSeparator7";
      this.toolStripSeparator7.Size = new System.Drawing.Size(190, 6);
      // 
      // windowsMessengerSubMenuItem
      // 
      this.windowsMessengerSubMenuItem.Name = "windowsMessengerSubMenuItem";
      this.windowsMessengerSubMenuItem.Size = new System.Drawing.Size(193, 22);
      this.windowsMessengerSubMenuItem.Text = "Windows Messenger";
      // 
      // sunJavaConsoleSubMenuItem
      // 
      this.sunJavaConsoleSubMenuItem.Name = "sunJavaConsoleSubMenuItem";
      this.sunJavaConsoleSubMenuItem.Size = new System.Drawing.Size(193, 22);
      this.sunJavaConsoleSubMenuItem.Text = "Sun Java Console";
      // 
      // toolStripSeparator9
      // 
      this.toolStripSeparator9.Name = "toolStripSeparator9";
      this.toolStripSeparator9.Size = new System.Drawing.Size(190, 6);
      // 
      // internetOptionsSubMenuItem
      // 
      this.internetOptionsSubMenuItem.Name = "internetOptionsSubMenuItem";
      this.internetOptionsSubMenuItem.Size = new System.Drawing.Size(193, 22);
      this.internetOptionsSubMenuItem.Text = "Internet Options";
      // 
      // helpMainMenuItem
      // 
      this.helpMainMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contentAndIndexSubMenuItem,
            this.toolStripSeparator10,
            this.aboutInternetExplorerSubMenuItem});
      this.helpMainMenuItem.Name = "helpMainMenuItem";
      this.helpMainMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.H)));
      this.helpMainMenuItem.Size = new System.Drawing.Size(44, 20);
      this.helpMainMenuItem.Text = "Help";
      // 
      // contentAndIndexSubMenuItem
      // 
      this.contentAndIndexSubMenuItem.Name = "contentAndIndexSubMenuItem";
      this.contentAndIndexSubMenuItem.Size = new System.Drawing.Size(255, 22);
      this.contentAndIndexSubMenuItem.Text = "Content and Index";
      // 
      // toolStripSeparator10
      // 
      this.toolStripSeparator10.Name = "toolStripSeparator10";
      this.toolStripSeparator10.Size = new System.Drawing.Size(252, 6);
      // 
      // aboutInternetExplorerSubMenuItem
      // 
      this.aboutInternetExplorerSubMenuItem.Name = "aboutInternetExplorerSubMenuItem";
      this.aboutInternetExplorerSubMenuItem.Size = new System.Drawing.Size(255, 22);
      this.aboutInternetExplorerSubMenuItem.Text = "About the Simulated Web Browser";
      // 
      // simulationWarning
      // 
      this.simulationWarning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.simulationWarning.AutoSize = true;
      this.simulationWarning.BackColor = System.Drawing.Color.Transparent;
      this.simulationWarning.ForeColor = System.Drawing.Color.Red;
      this.simulationWarning.Location = new System.Drawing.Point(642, 16);
      this.simulationWarning.Name = "simulationWarning";
      this.simulationWarning.Size = new System.Drawing.Size(105, 13);
      this.simulationWarning.TabIndex = 10;
      this.simulationWarning.Text = "SIMULATION ONLY";
      // 
      // homeButton
      // 
      this.homeButton.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.LowProfile;
      this.homeButton.Location = new System.Drawing.Point(107, 7);
      this.homeButton.Name = "homeButton";
      this.homeButton.Size = new System.Drawing.Size(26, 31);
      this.homeButton.TabIndex = 2;
      this.homeButton.Tag = "Home";
      this.homeButton.Values.Image = SimAppResources.ChromeHome;
      this.homeButton.Values.Text = "";
      this.homeButton.Click += new System.EventHandler(this.homeButton_Click);
      // 
      // reloadButton
      // 
      this.reloadButton.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.LowProfile;
      this.reloadButton.Location = new System.Drawing.Point(75, 7);
      this.reloadButton.Name = "reloadButton";
      this.reloadButton.Size = new System.Drawing.Size(26, 31);
      this.reloadButton.TabIndex = 1;
      this.reloadButton.Values.Image = SimAppResources.ChromeRefresh;
      this.reloadButton.Values.Text = "";
      this.reloadButton.Click += new System.EventHandler(this.reloadButton_Click);
      // 
      // stopLoadingButton
      // 
      this.stopLoadingButton.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.LowProfile;
      this.stopLoadingButton.Location = new System.Drawing.Point(75, 7);
      this.stopLoadingButton.Name = "stopLoadingButton";
      this.stopLoadingButton.Size = new System.Drawing.Size(26, 31);
      this.stopLoadingButton.TabIndex = 0;
      this.stopLoadingButton.Values.Image = SimAppResources.ChromeStop;
      this.stopLoadingButton.Values.Text = "";
      this.stopLoadingButton.Click += new System.EventHandler(this.stopLoadingButton_Click);
      this.stopLoadingButton.EnabledChanged += new System.EventHandler(this.stopLoadingButton_EnabledChanged);
      // 
      // forwardButton
      // 
      this.forwardButton.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.LowProfile;
      this.forwardButton.Location = new System.Drawing.Point(40, 7);
      this.forwardButton.Name = "forwardButton";
      this.forwardButton.Size = new System.Drawing.Size(26, 31);
      this.forwardButton.TabIndex = 0;
      this.forwardButton.Values.Image = SimAppResources.ChromeForward;
      this.forwardButton.Values.Text = "";
      this.forwardButton.Click += new System.EventHandler(this.forwardButton_Click);
      // 
      // backButton
      // 
      this.backButton.ButtonStyle = ComponentFactory.Krypton.Toolkit.ButtonStyle.LowProfile;
      this.backButton.Location = new System.Drawing.Point(9, 7);
      this.backButton.Name = "backButton";
      this.backButton.Size = new System.Drawing.Size(26, 31);
      this.backButton.TabIndex = 0;
      this.backButton.Values.Image = SimAppResources.ChromeBack;
      this.backButton.Values.Text = "";
      this.backButton.Click += new System.EventHandler(this.backButton_Click);
      // 
      // urlPanel
      // 
      this.urlPanel.AutoSize = true;
      this.urlPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.urlPanel.Controls.Add(this.loadingAnimation);
      this.urlPanel.Controls.Add(this.bookmarksBar);
      this.urlPanel.Controls.Add(this.webPageSeparator);
      this.urlPanel.Controls.Add(this.simulationWarning);
      this.urlPanel.Controls.Add(this.urlComboBox);
      this.urlPanel.Controls.Add(this.homeButton);
      this.urlPanel.Controls.Add(this.backButton);
      this.urlPanel.Controls.Add(this.forwardButton);
      this.urlPanel.Controls.Add(this.stopLoadingButton);
      this.urlPanel.Controls.Add(this.reloadButton);
      this.urlPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.urlPanel.Location = new System.Drawing.Point(0, 0);
      this.urlPanel.MinimumSize = new System.Drawing.Size(0, 44);
      this.urlPanel.Name = "urlPanel";
      this.urlPanel.Size = new System.Drawing.Size(755, 44);
      this.urlPanel.StateCommon.Color1 = System.Drawing.Color.FromArgb(245, 245, 246);
      this.urlPanel.StateCommon.Color2 = System.Drawing.Color.FromArgb(203, 203, 223);
      this.urlPanel.StateCommon.ColorStyle = ComponentFactory.Krypton.Toolkit.PaletteColorStyle.LinearVertical45Degrees;
      this.urlPanel.TabIndex = 7;
      // 
      // loadingAnimation
      // 
      this.loadingAnimation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.loadingAnimation.Image = R3.Avalanche.SimApp.SimAppResources.busy_animation_21x21;
      this.loadingAnimation.Location = new System.Drawing.Point(615, 15);
      this.loadingAnimation.Name = "loadingAnimation";
      this.loadingAnimation.Size = new System.Drawing.Size(16, 16);
      this.loadingAnimation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.loadingAnimation.TabIndex = 14;
      this.loadingAnimation.TabStop = false;
      this.loadingAnimation.Visible = false;
      // 
      // bookmarksBar
      // 
      this.bookmarksBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.bookmarksBar.Location = new System.Drawing.Point(0, 36);
      this.bookmarksBar.Name = "bookmarksBar";
      this.bookmarksBar.Size = new System.Drawing.Size(751, 3);
      this.bookmarksBar.TabIndex = 13;
      this.bookmarksBar.Visible = false;
      // 
      // webPageSeparator
      // 
      this.webPageSeparator.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.webPageSeparator.Location = new System.Drawing.Point(0, 43);
      this.webPageSeparator.Name = "webPageSeparator";
      this.webPageSeparator.Size = new System.Drawing.Size(755, 1);
      this.webPageSeparator.StateCommon.Color1 = System.Drawing.Color.FromArgb(((int)(((byte)(173)))), ((int)(((byte)(173)))), ((int)(((byte)(193)))));
      this.webPageSeparator.TabIndex = 11;
      this.webPageSeparator.Text = "kryptonBorderEdge1";
      // 
      // urlComboBox
      // 
      this.urlComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.urlComboBox.Location = new System.Drawing.Point(142, 12);
      this.urlComboBox.Name = "urlComboBox";
      this.urlComboBox.Size = new System.Drawing.Size(493, 22);
      this.urlComboBox.StateCommon.Content.Font = new System.Drawing.Font("Segoe UI", 10F);
      this.urlComboBox.TabIndex = 0;
      this.urlComboBox.Leave += new System.EventHandler(this.urlComboBox_Leave);
      this.urlComboBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.urlComboBox_KeyUp);
      // 
      // navigationToolbarPanel
      // 
      this.navigationToolbarPanel.AutoSize = true;
      this.navigationToolbarPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      this.navigationToolbarPanel.Controls.Add(this.urlPanel);
      this.navigationToolbarPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.navigationToolbarPanel.Location = new System.Drawing.Point(0, 0);
      this.navigationToolbarPanel.Name = "navigationToolbarPanel";
      this.navigationToolbarPanel.Size = new System.Drawing.Size(755, 44);
      this.navigationToolbarPanel.TabIndex = 0;
      // 
      // iExplorerPageWindow
      // 
      this.iExplorerPageWindow.Dock = System.Windows.Forms.DockStyle.Fill;
      this.iExplorerPageWindow.Location = new System.Drawing.Point(0, 0);
      this.iExplorerPageWindow.MinimumSize = new System.Drawing.Size(20, 20);
      this.iExplorerPageWindow.Name = "iExplorerPageWindow";
      this.iExplorerPageWindow.Size = new System.Drawing.Size(755, 521);
      this.iExplorerPageWindow.TabIndex = 8;
      this.iExplorerPageWindow.Url = new System.Uri("http://www.simulation-vendor.example", System.UriKind.Absolute);
      this.iExplorerPageWindow.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.iExplorerPageWindow_Navigating);
      this.iExplorerPageWindow.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.iExplorerPageWindow_DocumentCompleted);
      // 
      // webPageControlPanel
      // 
      this.webPageControlPanel.AutoScroll = true;
      this.webPageControlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.webPageControlPanel.Location = new System.Drawing.Point(0, 0);
      this.webPageControlPanel.Margin = new System.Windows.Forms.Padding(0);
      this.webPageControlPanel.Name = "webPageControlPanel";
      this.webPageControlPanel.Size = new System.Drawing.Size(755, 521);
      this.webPageControlPanel.StateCommon.Color1 = System.Drawing.Color.White;
      this.webPageControlPanel.TabIndex = 9;
      // 
      // browsingPanel
      // 
      this.browsingPanel.Controls.Add(this.webPageControlPanel);
      this.browsingPanel.Controls.Add(this.iExplorerPageWindow);
      this.browsingPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.browsingPanel.Location = new System.Drawing.Point(0, 44);
      this.browsingPanel.Name = "browsingPanel";
      this.browsingPanel.Size = new System.Drawing.Size(755, 521);
      this.browsingPanel.TabIndex = 9;
      // 
      // popupResultsList
      // 
      this.popupResultsList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.popupResultsList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.popupResultsList.FormattingEnabled = true;
      this.popupResultsList.ItemHeight = 26;
      this.popupResultsList.Location = new System.Drawing.Point(142, 35);
      this.popupResultsList.Name = "popupResultsList";
      this.popupResultsList.Size = new System.Drawing.Size(493, 238);
      this.popupResultsList.TabIndex = 14;
      this.popupResultsList.Visible = false;
      this.popupResultsList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.popupResultsList_DrawItem);
      this.popupResultsList.Leave += new System.EventHandler(this.popupResultsList_Leave);
      this.popupResultsList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.popupResultsList_KeyDown);
      this.popupResultsList.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.popupResultsList_Format);
      // 
      // BrowserAppWindow
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.ClientSize = new System.Drawing.Size(840, 575);
      this.Controls.Add(this.popupResultsList);
      this.Controls.Add(this.browsingPanel);
      this.Controls.Add(this.navigationToolbarPanel);
      this.Controls.Add(this.mainMenuStrip);
      this.Controls.Add(this.iExplorerStatusStrip);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MainMenuStrip = this.mainMenuStrip;
      this.MinimumSize = new System.Drawing.Size(300, 229);
      this.Name = "BrowserAppWindow";
      this.Text = "Web Browser";
      this.Load += new System.EventHandler(this.BrowserAppWindowBase_Load);
      this.mainMenuStrip.ResumeLayout(false);
      this.mainMenuStrip.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.urlPanel)).EndInit();
      this.urlPanel.ResumeLayout(false);
      this.urlPanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.loadingAnimation)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.navigationToolbarPanel)).EndInit();
      this.navigationToolbarPanel.ResumeLayout(false);
      this.navigationToolbarPanel.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.webPageControlPanel)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.browsingPanel)).EndInit();
      this.browsingPanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

  }
}
