/*
 * Gives a session review view read access to scenario, session, participants, roles, assessable
 * entities and assessment. It also offers requests to select whiteboards or times, and queries for
 * the current selection and feedback defaults.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
  public interface ISessionReviewContext
  {
    ScenarioDetails ScenarioDetails { get; }
    SessionDetails SessionDetails { get; }
    IParticipantList Participants { get; }
    IRoleAssignments RoleAssignments { get; }
    IEnumerable<AssessableEntity> AssessableEntities { get; }
    void RequestWhiteboardSelection(WhiteboardKey boardKey);
    void RequestTimeSelection(TimeSpan time);
    void RequestShowWhiteboardLifetimeHighlights(WhiteboardKey whiteboard);
    SessionAssessment SessionAssessment { get; }
    TimeSpan GetPreferredFeedbackInsertTime();
    string GetPreferredFeedbackTargetLogin();
    TimeSpan GetCurrentlySelectedTime();
	}
}
