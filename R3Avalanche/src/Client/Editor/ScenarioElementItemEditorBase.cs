using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using R3.Avalanche.Client;
using R3.Avalanche.Plugin;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimControls
{
    /// <summary>
    /// Base of the Windows Forms editors of scenario elements. It holds the services and contexts
    /// the host hands in, copies the item into the editors when editing starts or the GUI is
    /// refreshed, and copies the editors back into the item, between OnItemChanging and
    /// OnItemChanged, when a subclass reports a change.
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
        protected IDisplayNameLookup displayNameLookup;
        /// <summary>
        /// Set while the item is copied into the editors, so that the editors' own change events
        /// are not reported as user changes.
        /// </summary>
        protected bool copyingItemToEditors;

        public event EventHandler OnItemChanging;
        public event EventHandler OnItemChanged;
        public event EventHandler OnBeforeDialogWindowShown;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TextInputPromptingMethod UserTextInputPromptingMethod { get; set; }

        public void SetRequiredServices(ICommandManager myCommandManager, IClientSystem clientSystem, IPluginGroup pluginGroup, IScriptingFactory scriptingFactory, ContentManagement contentManagement)
        {
            this.commandManager = myCommandManager;
            this.clientSystem = clientSystem;
            this.pluginGroup = pluginGroup;
            this.scriptingFactory = scriptingFactory;
            this.contentManagement = contentManagement;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScenarioContext ScenarioContext { set { scenarioContext = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IScenarioDesignerContext ScenarioDesignerContext { set { scenarioDesignerContext = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionReviewContext SessionReviewContext { set { sessionReviewContext = value; } }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDisplayNameLookup DisplayNameLookup
        {
            get { return displayNameLookup; }
            set { displayNameLookup = value; }
        }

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

        /// <summary>
        /// An editor keeps no area state of its own unless it overrides this.
        /// </summary>
        public virtual void GetAreaState(GuiLevelForUndo guiLevelForUndo, out Dictionary<string, string> areaState, out Dictionary<string, string> additionalAreaState)
        {
            areaState = new Dictionary<string, string>();
            additionalAreaState = new Dictionary<string, string>();
        }

        public virtual void SetAreaState(Dictionary<string, string> areaState, Dictionary<string, string> additionalAreaState)
        {
        }

        protected void copyItemToEditors()
        {
            copyingItemToEditors = true;
            try
            {
                copyItemToEditorsInternal();
            }
            finally
            {
                copyingItemToEditors = false;
            }
        }

        /// <summary>
        /// Called by a subclass when it is given a new item: the editors show it.
        /// </summary>
        protected void notifyNewItemForEditing()
        {
            copyItemToEditors();
        }

        /// <summary>
        /// Called by a subclass when the user has changed an editor: the editors are copied into
        /// the item between OnItemChanging and OnItemChanged.
        /// </summary>
        protected void notifyItemChanged()
        {
            if (copyingItemToEditors)
            {
                return;
            }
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
    }
}
