/*
 * Declares the source of scenario events during a simulation: advancing one second at a time, fast
 * forward, replay of the latest events, rewind to an inject, and requested edits to lookahead
 * events. Methods that move time take an ISimulationScriptableArena, and Reset and PrintState
 * cover restarting and dumping state.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public interface IScenarioEventProvider
    {
        void Reset();
        /// <summary>
        /// Results come back through three out parameters instead of a return value: whether time
        /// stalled, whether the scenario ended, and the ScenarioEvent array for that step.
        /// </summary>
        void SecondElapsed(ISimulationScriptableArena scriptingArena, out bool timeStalled, out bool scenarioEnded, out ScenarioEvent[] eventsout);
        FastForwardResult FastForward(ISimulationScriptableArena scriptingArena, ScenarioControlRequester whoRequestedControl);
        FastForwardResult ReplayLatest(ISimulationScriptableArena scriptingArena);
        /// <summary>
        /// Request methods name an executorId and address items by their unique Guid; move and
        /// duplicate also take a new time in seconds.
        /// </summary>
        void RequestMoveLookaheadEvent(string executorId, Guid uniqueItemId, double newTimeInSeconds);
        void UpdateLookaheadInfo(LookaheadInfo lookaheadUpdate, ISimulationScriptableArena scriptingArena);
        /// <summary>
        /// Returns a RewindResult and also fills two lists: the rewound injects and the injects to
        /// be played next.
        /// </summary>
        RewindResult Rewind(ISimulationScriptableArena scriptingArena, Guid injectId, out List<ScenarioEvent> rewindedInject, out List<ScenarioEvent> nextToBePlayedInject);
        void RequestAddLookaheadEvent(string executorId, ScenarioEvent inject);
        void RequestDuplicateLookaheadEvent(string executorId, Guid uniqueItemId, double newTimeInSeconds);
        void RequestChangeItemsEnabledState(string executorId, Guid[] uniqueItemIds, bool newEnabledState);
        void PrintState(string title, ISimulationScriptableArena scriptingArena);
    }
}
