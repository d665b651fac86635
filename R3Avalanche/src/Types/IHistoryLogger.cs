/*
 * Declares a logger that records session events into history. Every log call takes the session
 * proxy first and returns a Guid. It logs user submissions, scenario events (received, received
 * late or skipped), sim arena state updates singly or as a list, application state, and simulation
 * warnings either now or at a given session time. History event targets are attached and detached
 * per session id.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Client;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    public interface IHistoryLogger
    {
        Guid LogUserSubmission(IActiveSessionProxy session, string username, IUserSubmission submission);
        
        Guid LogScenarioEvent(IActiveSessionProxy session, ScenarioEvent eventDetails, TrackReference recipients);

        Guid LogDelayedReceiptScenarioEvent(IActiveSessionProxy session, TimeSpan timeOfReceipt, ScenarioEvent eventDetails, TrackReference recipients);

        Guid LogSkippedScenarioEvent(IActiveSessionProxy session, ScenarioEvent eventDetails, TrackReference recipients);

        Guid LogSimArenaState(IActiveSessionProxy session, IList<ISimArenaUpdate> arenaStateUpdates);

        Guid LogSimArenaState(IActiveSessionProxy session, ISimArenaUpdate arenaStateUpdate);

        Guid LogApplicationState(IActiveSessionProxy session);

        Guid LogSimulationWarning(IActiveSessionProxy session, SimulationWarning warning);

        Guid LogRetrospectiveSimulationWarning(IActiveSessionProxy session, TimeSpan sessionTime, SimulationWarning warning);
        

        void AttachHistoryEventTarget(int sessionId, IHistoryEventTarget historyEventTarget);
        void DetachHistoryEventTarget(int sessionId);
    }
}
