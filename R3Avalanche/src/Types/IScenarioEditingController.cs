/*
 * Adds setting the designer view state to an undoable editing controller for
 * ScenarioWithViewState.
 */
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    public interface IScenarioEditingController : IUndoableEditingController<ScenarioWithViewState>
    {
        void SetScenarioDesignerViewState(ScenarioDesignerViewState before);
    }
}
