using System.Collections.Generic;
using R3.Avalanche.Client;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A normal editor that supports extra scenario-shaped services and information to help
    /// it position scenario events correctly
    /// </summary>
    public interface IScenarioElementGuiEditor : IItemGuiEditor
    {
        /// <summary>
        /// Services come through this call rather than a constructor.
        /// </summary>
        void SetRequiredServices(ICommandManager myCommandManager, IClientSystem clientSystem, IPluginGroup pluginGroup, IScriptingFactory scriptingFactory, ContentManagement contentManagement);
        IScenarioContext ScenarioContext { set; }
        IScenarioDesignerContext ScenarioDesignerContext { set; }
        ISessionReviewContext SessionReviewContext { set; }
        /// <summary>
        /// The only context member with a getter; the three contexts above are set-only.
        /// </summary>
        IDisplayNameLookup DisplayNameLookup { get; set; }
        

        void StartEditing();
        void Focus();
        void RefreshGUI();

        // Implement this for each editor we have now - at least that's the theory for now
        // It will allow the scenario UI code to ask the editor for the changes I relate to
        // depending on the desired undo semantics (the GuiLevel we're currently offering)


        void GetAreaState(GuiLevelForUndo guiLevelForUndo, out Dictionary<string, string> areaState, out Dictionary<string, string> additionalAreaState);

        /// <summary>
        /// Takes the two dictionaries that GetAreaState produces; pass them back together.
        /// </summary>
        void SetAreaState(Dictionary<string, string> areaState, Dictionary<string, string> additionalAreaState);
    }
}
