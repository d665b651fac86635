/*
 * Combines several GUI editor interfaces and uses new to declare an Item typed as
 * AssessmentCriterion, hiding any same-named inherited member.
 */
using System.Windows;
using System.Windows.Controls;

namespace R3.Avalanche.Types
{
    public interface IAssessmentCriterionEditor : IScenarioElementGuiEditor, IItemGuiEditor, IGuiViewer, IGuiControl, IScreenElement
    {
        new AssessmentCriterion Item { get; set; }
    }
}
