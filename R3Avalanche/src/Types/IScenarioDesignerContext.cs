/*
 * Declares designer state: the preview simulation model, the designer's login, the scenario
 * details and a features-changed event.
 */
using System;

namespace R3.Avalanche.Types
{
    public interface IScenarioDesignerContext
    {
        IPreviewSimulationModel PreviewSimulationModel{ get; }
        string DesignerUserLogin { get; }
        event EventHandler ScenarioFeaturesChanged;
        ScenarioDetails ScenarioDetails { get; }
    }
}
