/*
 * The host hands in services and contexts through SetRequiredServices and the setters, which only
 * store them for subclasses. Subclasses override copyItemToEditorsInternal and
 * copyEditorsToItemInternal, and call notifyItemChanged from their controls' change handlers. The
 * copyingItemToEditors flag turns those calls into no-ops while the item is being loaded into the
 * editors. Every IGuiControl member goes through Host, so the first such call creates the
 * ElementHost, and the host's layout then acts on the ElementHost, not on this WPF control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using R3.Avalanche.Client;
using R3.Avalanche.Plugin;
using R3.Avalanche.Types;
using UserControl = System.Windows.Controls.UserControl;

namespace R3.Avalanche.SimControls
{
    /// <summary>
    /// Base of the WPF editors of scenario elements. The editor is a WPF UserControl that carries
    /// its own ElementHost, through which it takes its place among the host's Windows Forms
    /// controls (IGuiControl). Like the Windows Forms base, it copies the item into the editors
    /// when editing starts and back into the item, between OnItemChanging and OnItemChanged, when
    /// a subclass reports a change.
    /// </summary>
    public class ScenarioElementItemEditorBaseWpf : UserControl, IScenarioElementGuiEditor
    {
        /// <summary>
        /// Null until Host is first read. From then on the same ElementHost is used.
        /// </summary>
        private ElementHost host;

        protected ICommandManager commandManager;
        protected IClientSystem clientSystem;
        protected IPluginGroup pluginGroup;
        protected IScriptingFactory scriptingFactory;
        protected ContentManagement contentManagement;
        protected IScenarioContext scenarioContext;
        protected IScenarioDesignerContext scenarioDesignerContext;
        protected ISessionReviewContext sessionReviewContext;
        protected IDisplayNameLookup displayNameLookup;
        /// <summary>
        /// True only while copyItemToEditors runs, and notifyItemChanged does nothing while it is
        /// set.
        /// </summary>
        protected bool copyingItemToEditors;

        public event EventHandler OnItemChanging;
        public event EventHandler OnItemChanged;
        public event EventHandler OnBeforeDialogWindowShown;

        /// <summary>
        /// Stored for subclasses; nothing in this class reads it.
        /// </summary>
        public TextInputPromptingMethod UserTextInputPromptingMethod { get; set; }

        /// <summary>
        /// The Windows Forms control that shows this editor, created on first use.
        /// </summary>
        public ElementHost Host
        {
            get
            {
                if (host == null)
                {
                    // Setting Child makes this control the ElementHost's content. The host is
                    // created only once, so the control keeps one ElementHost for its whole life.
                    host = new ElementHost { Child = this };
                }
                return host;
            }
        }

        public void SetRequiredServices(ICommandManager myCommandManager, IClientSystem clientSystem, IPluginGroup pluginGroup, IScriptingFactory scriptingFactory, ContentManagement contentManagement)
        {
            this.commandManager = myCommandManager;
            this.clientSystem = clientSystem;
            this.pluginGroup = pluginGroup;
            this.scriptingFactory = scriptingFactory;
            this.contentManagement = contentManagement;
        }

        /// <summary>
        /// These setters are write-only: the contexts are kept in the protected fields for
        /// subclasses to read.
        /// </summary>
        public IScenarioContext ScenarioContext { set { scenarioContext = value; } }
        public IScenarioDesignerContext ScenarioDesignerContext { set { scenarioDesignerContext = value; } }
        public ISessionReviewContext SessionReviewContext { set { sessionReviewContext = value; } }

        public IDisplayNameLookup DisplayNameLookup
        {
            get { return displayNameLookup; }
            set { displayNameLookup = value; }
        }

        /// <summary>
        /// Kept for the host; the WPF content scrolls itself where it has a ScrollViewer.
        /// </summary>
        public bool AutoScroll { get; set; }

        /// <summary>
        /// Initialise, Shutdown and SetAreaState do nothing here; subclasses override them where
        /// they need to.
        /// </summary>
        public virtual void Initialise()
        {
        }

        public virtual void Shutdown()
        {
        }

        public virtual void StartEditing()
        {
            copyItemToEditors();
        }

        void IScenarioElementGuiEditor.Focus()
        {
            Focus();
        }

        public virtual void RefreshGUI()
        {
            copyItemToEditors();
        }

        public virtual void GetAreaState(GuiLevelForUndo guiLevelForUndo, out Dictionary<string, string> areaState, out Dictionary<string, string> additionalAreaState)
        {
            // Empty dictionaries, not null, so the out values from this base are never null.
            areaState = new Dictionary<string, string>();
            additionalAreaState = new Dictionary<string, string>();
        }

        public virtual void SetAreaState(Dictionary<string, string> areaState, Dictionary<string, string> additionalAreaState)
        {
        }

        protected void copyItemToEditors()
        {
            copyingItemToEditors = true;
            // The finally clears the flag even if a subclass throws while copying, so later user
            // changes are still reported.
            try
            {
                copyItemToEditorsInternal();
            }
            finally
            {
                copyingItemToEditors = false;
            }
        }

        protected void notifyItemChanged()
        {
            if (copyingItemToEditors)
            {
                return;
            }
            // Listeners see the item before and after the copy. Each event is skipped when nobody
            // subscribes to it.
            OnItemChanging?.Invoke(this, EventArgs.Empty);
            copyEditorsToItemInternal();
            OnItemChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void fireBeforeDialogWindowShown()
        {
            OnBeforeDialogWindowShown?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void copyItemToEditorsInternal()
        {
        }

        protected virtual void copyEditorsToItemInternal()
        {
        }

        #region IGuiControl through the host

        /// <summary>
        /// Reading the handle creates the ElementHost and its window handle if they don't exist
        /// yet.
        /// </summary>
        IntPtr IGuiControl.Handle { get { return Host.Handle; } }
        Control IGuiControl.Parent { get { return Host.Parent; } set { Host.Parent = value; } }
        DockStyle IGuiControl.Dock { get { return Host.Dock; } set { Host.Dock = value; } }
        int IGuiControl.Top { get { return Host.Top; } }
        int IGuiControl.Left { get { return Host.Left; } }
        int IGuiControl.Width { get { return Host.Width; } }
        int IGuiControl.Height { get { return Host.Height; } }
        void IGuiControl.SetBounds(int x, int y, int width, int height) { Host.SetBounds(x, y, width, height); }
        System.Drawing.Size IGuiControl.PreferredSize { get { return Host.PreferredSize; } }
        System.Drawing.Size IGuiControl.Size { get { return Host.Size; } set { Host.Size = value; } }
        System.Drawing.Point IGuiControl.Location { get { return Host.Location; } set { Host.Location = value; } }
        bool IGuiControl.Visible { get { return Host.Visible; } set { Host.Visible = value; } }
        void IGuiControl.SendToBack() { Host.SendToBack(); }
        void IGuiControl.BringToFront() { Host.BringToFront(); }
        /// <summary>
        /// Focus goes to the WPF control itself, not to the ElementHost. The result tells whether
        /// it took the focus.
        /// </summary>
        bool IGuiControl.Focus() { return Focus(); }
        void IGuiControl.Refresh() { Host.Refresh(); }
        /// <summary>
        /// Disposes the ElementHost, since this WPF control has no Dispose of its own.
        /// </summary>
        void IGuiControl.Dispose() { Host.Dispose(); }

        #endregion
    }
}
