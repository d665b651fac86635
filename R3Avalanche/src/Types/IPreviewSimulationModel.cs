/*
 * Adds scenario-details change handling to a client-side simulation model.
 */
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    public interface IPreviewSimulationModel : IClientSideSimulationModel
    {
        void HandleScenarioDetailsChanged(IScenarioContext context);
    }
}
