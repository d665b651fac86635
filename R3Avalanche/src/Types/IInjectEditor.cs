/*
 * Declares an inject editor that combines the editor, viewer and tab interfaces and adds only a
 * way to set the scenario type.
 */
using System.Windows.Forms;

namespace R3.Avalanche.Types
{
    public interface IInjectEditor : ITimelineItemEditor, IScenarioElementGuiEditor, IItemGuiEditor, IGuiViewer, IGuiControl, IScreenElement, ITabContents
    {
        void SetScenarioType(ScenarioType scenario_type);
    }
}
