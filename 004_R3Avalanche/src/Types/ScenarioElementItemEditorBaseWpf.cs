using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using R3.Avalanche.Client;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The WPF twin of ScenarioElementItemEditorBase: a WPF UserControl that the Windows Forms
    /// screens place through an ElementHost, to which the IGuiControl members are handed on.
    /// </summary>
    public class ScenarioElementItemEditorBaseWpf : System.Windows.Controls.UserControl, IScenarioElementGuiEditor
    {
        protected ICommandManager commandManager;
        protected IClientSystem clientSystem;
        protected IPluginGroup pluginGroup;
        protected IScriptingFactory scriptingFactory;
        protected ContentManagement contentManagement;
        protected IScenarioContext scenarioContext;
        protected IScenarioDesignerContext scenarioDesignerContext;
        protected ISessionReviewContext sessionReviewContext;
        private bool copyingItemToEditors;
        private ElementHost host;

        public event EventHandler OnBeforeDialogWindowShown;
        public event EventHandler OnItemChanging;
        public event EventHandler OnItemChanged;

        public TextInputPromptingMethod UserTextInputPromptingMethod { get; set; }
        public IDisplayNameLookup DisplayNameLookup { get; set; }
        public IScenarioContext ScenarioContext { set { scenarioContext = value; } }
        public IScenarioDesignerContext ScenarioDesignerContext { set { scenarioDesignerContext = value; } }
        public ISessionReviewContext SessionReviewContext { set { sessionReviewContext = value; } }
        public bool AutoScroll { get; set; }

        /// <summary>
        /// The Windows Forms control that shows this editor.
        /// </summary>
        protected ElementHost Host
        {
            get
            {
                if (host == null)
                    host = new ElementHost { Child = this };
                return host;
            }
        }

        public virtual void SetRequiredServices(ICommandManager myCommandManager, IClientSystem clientSystem, IPluginGroup pluginGroup, IScriptingFactory scriptingFactory, ContentManagement contentManagement)
        {
            this.commandManager = myCommandManager;
            this.clientSystem = clientSystem;
            this.pluginGroup = pluginGroup;
            this.scriptingFactory = scriptingFactory;
            this.contentManagement = contentManagement;
        }

        public virtual void Initialise() { }
        public virtual void Shutdown() { }
        public virtual void StartEditing() { copyItemToEditors(); }
        public virtual void RefreshGUI() { copyItemToEditors(); }
        void IScenarioElementGuiEditor.Focus() { Focus(); }

        public virtual void GetAreaState(GuiLevelForUndo guiLevelForUndo, out Dictionary<string, string> areaState, out Dictionary<string, string> additionalAreaState)
        {
            areaState = new Dictionary<string, string>();
            additionalAreaState = new Dictionary<string, string>();
        }

        public virtual void SetAreaState(Dictionary<string, string> areaState, Dictionary<string, string> additionalAreaState) { }

        protected virtual void copyItemToEditorsInternal() { }
        protected virtual void copyEditorsToItemInternal() { }

        protected void copyItemToEditors()
        {
            copyingItemToEditors = true;
            try { copyItemToEditorsInternal(); }
            finally { copyingItemToEditors = false; }
        }

        protected void notifyNewItemForEditing()
        {
            copyItemToEditors();
        }

        protected void notifyItemChanged()
        {
            if (copyingItemToEditors)
                return;
            if (OnItemChanging != null) OnItemChanging(this, EventArgs.Empty);
            copyEditorsToItemInternal();
            if (OnItemChanged != null) OnItemChanged(this, EventArgs.Empty);
        }

        protected void fireBeforeDialogWindowShown()
        {
            if (OnBeforeDialogWindowShown != null) OnBeforeDialogWindowShown(this, EventArgs.Empty);
        }

        #region IGuiControl, handed on to the host
        IntPtr IGuiControl.Handle { get { return Host.Handle; } }
        Control IGuiControl.Parent { get { return Host.Parent; } set { Host.Parent = value; } }
        DockStyle IGuiControl.Dock { get { return Host.Dock; } set { Host.Dock = value; } }
        int IGuiControl.Top { get { return Host.Top; } }
        int IGuiControl.Left { get { return Host.Left; } }
        int IGuiControl.Width { get { return Host.Width; } }
        int IGuiControl.Height { get { return Host.Height; } }
        void IGuiControl.SetBounds(int x, int y, int width, int height) { Host.SetBounds(x, y, width, height); }
        Size IGuiControl.PreferredSize { get { return Host.PreferredSize; } }
        Size IGuiControl.Size { get { return Host.Size; } set { Host.Size = value; } }
        Point IGuiControl.Location { get { return Host.Location; } set { Host.Location = value; } }
        bool IGuiControl.Visible { get { return Host.Visible; } set { Host.Visible = value; } }
        void IGuiControl.SendToBack() { Host.SendToBack(); }
        void IGuiControl.BringToFront() { Host.BringToFront(); }
        bool IGuiControl.Focus() { return Focus(); }
        void IGuiControl.Refresh() { Host.Refresh(); }
        void IGuiControl.Dispose() { Host.Dispose(); }
        #endregion
    }
}
