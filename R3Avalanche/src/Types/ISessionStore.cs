/*
 * Defines persistence for sessions: adding and reading them, and updating their details, state,
 * duration, caption, trash flag and assessment. It also stores scenario snapshots and offers
 * paired acquire and release locks for debriefing and assessment, keyed by session id and login.
 */
using System;
using R3.Avalanche.Types;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
  public interface ISessionStore : IAvailabilityTestable
  {
    void UpdateSessionDetails(int sessionID, SessionDetails details);
    /// <summary>
    /// Returns the new session's int id, and hands back the Guid of a scenario snapshot through the
    /// out parameter.
    /// </summary>
    int AddNewSession(SessionDetails details, out Guid scenarioSnapshotId);
    void RetrieveSession(int sessionID, out SessionDetails details);
    SessionDetails[] GetStoredSessionDetails(params SessionState[] states);
    SessionDetails GetSessionDetails(int sessionID);
    void UpdateSessionState(int sessionID, SessionState sessionState);
    int[] GetSessionIdsForScenarioVersion(ScenarioKey scenarioKey);
    bool IsScenarioVersionUsedByAnySessions(ScenarioKey scenarioKey);
    Guid AddNewScenarioSnapshot(ScenarioDetails scenarioDetails);
    void UpdateSessionAssessment(int sessionID, bool isFinalised, CompetencyEntry[] competencies, List<HistoryItemDetails> updatedHistoryItems, List<Guid> deletedHistoryItemIds);
    void DeleteSession(int sessionId);
    void UpdateSessionDuration(int sessionID, TimeSpan duration);
    void UpdateSessionCaption(int sessionID, string caption);
    void UpdateSessionTrashStatus(int sessionID, bool isTrashed);
    /// <summary>
    /// Each acquire has a matching release that takes the same sessionID and login arguments.
    /// </summary>
    void AcquireDebriefLock(int sessionID, string login);
    void ReleaseDebriefLock(int sessionID, string login);
    void AcquireAssessmentLock(int sessionID, string login);
    void ReleaseAssessmentLock(int sessionID, string login);
	}
}
