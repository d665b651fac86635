/*
 * An assessment task identified by a Guid that forms a tree through SubTasks. It reports
 * completion and refreshes its automatic markings from a session history and its competencies. It
 * also raises task events, can be cloned, and inherits the timeline auto-generation contract.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public interface IAssessmentTask : ITimelineItemAutoGenerator
	{
        Guid Guid { get; }

        String GetHeading(IUserDetailsSource userDetailsLookup);
		Boolean Completed { get; }

        List<IAssessmentTask> SubTasks { get; }
        String IconNickname { get; }

        void RefreshAutoMarkings(String executorId, SessionHistory history, SessionMarkings markings);
        void RefreshCompetencies(SessionCompetencies competencies);

        event AssessmentTaskEventHandler OnTaskEvents;
        
        IAssessmentTask Clone();
    }
}
