using System;
using System.Collections.Generic;
using System.Windows.Forms;
using R3.Avalanche.Client;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Base of the Windows Forms editors of scenario elements: holds the services and contexts the
    /// editor is given, copies the item into the editors when editing starts, and copies the editors
    /// back into the item, raising OnItemChanging and OnItemChanged, when the user changes them.
    /// </summary>
    public class ScenarioElementItemEditorBase : UserControl, IScenarioElementGuiEditor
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

        public event EventHandler OnBeforeDialogWindowShown;
        public event EventHandler OnItemChanging;
        public event EventHandler OnItemChanged;

        public TextInputPromptingMethod UserTextInputPromptingMethod { get; set; }
        public IDisplayNameLookup DisplayNameLookup { get; set; }
        public IScenarioContext ScenarioContext { set { scenarioContext = value; } }
        public IScenarioDesignerContext ScenarioDesignerContext { set { scenarioDesignerContext = value; } }
        public ISessionReviewContext SessionReviewContext { set { sessionReviewContext = value; } }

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

        /// <summary>
        /// Called by a subclass when it is given a new item: the editors show it.
        /// </summary>
        protected void notifyNewItemForEditing()
        {
            copyItemToEditors();
        }

        /// <summary>
        /// Called by a subclass when the user changed an editor: the item takes the editors' values.
        /// Changes made while the item is being copied into the editors are not the user's, and are ignored.
        /// </summary>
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
    }
}
