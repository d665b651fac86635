using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client
{
    /// <summary>
    /// Class connecting a scenario with its view state.
    /// </summary>
    [Serializable]
    public class ScenarioWithViewState
    {
        //////////////////////////////////////////////////////////////////////////
        #region private

        Scenario scenario;
        ScenarioDesignerViewState viewState;
        #endregion
        //////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Constructor creating things in a copy constructor
        /// </summary>
        /// <param name="reference">The reference.</param>
        public ScenarioWithViewState(ScenarioWithViewState reference)
            : this(reference.Scenario, reference.ViewState)
        { }
        /// <summary>
        /// Create an instance holding copies of the given scenario and view state.
        /// </summary>
        /// <param name="scenario">The scenario.</param>
        /// <param name="viewState">State of the view.</param>
        public ScenarioWithViewState(Scenario scenario, ScenarioDesignerViewState viewState)
        {
            // The instance holds its own Scenario and view state built from the arguments, so the
            // copy constructor builds them again rather than sharing. A null view state throws at
            // Clone.
            this.scenario = new Scenario(scenario);
            this.viewState = viewState.Clone();
        }

        /// <summary>
        /// Property for the scenario
        /// </summary>
        public Scenario Scenario { get { return scenario; } }

        /// <summary>
        /// Property for the viewstate
        /// </summary>
        public ScenarioDesignerViewState ViewState { get { return viewState; } }
    }
}
