/*
 * Represents a timeline entry for an exercise report: a time in seconds plus one of six kinds of
 * payload. The constructor is protected, so callers build items through the static factories. Each
 * factory sets exactly one payload field and leaves the other five null, so an item's kind can be
 * read from which field is non-null.
 */
using R3.Avalanche.Client.Modules;
using R3.Avalanche.Types;

namespace R3.Avalanche.Reporting {
    public class ExerciseEventReportItem {
        /// <summary>
        /// The time is a double, so fractional seconds are kept; the factories accept it as given,
        /// with no range check.
        /// </summary>
        public double TimeInSeconds;
        public ScenarioEvent ScenarioEvent;
        public IUserSubmission UserSubmission;
        public SessionMarkingComment SessionMarkingComment;
        public SessionMarkingScore SessionMarkingScore;
        public SimulationWarning SimulationWarning;
        public ExtensionReportEntry ExtensionEntry;

        /// <summary>
        /// Protected rather than private, so subclasses can still build items with any mix of
        /// payloads.
        /// </summary>
        protected ExerciseEventReportItem(double time, 
            ScenarioEvent scenarioEvent, 
            IUserSubmission userSubmission,
            SessionMarkingComment sessionMarkingComment,
            SessionMarkingScore sessionMarkingScore,
            SimulationWarning simulationWarning,
            ExtensionReportEntry extensionEntry)
        {
            TimeInSeconds = time;
            ScenarioEvent = scenarioEvent;
            UserSubmission = userSubmission;
            SessionMarkingComment = sessionMarkingComment;
            SessionMarkingScore = sessionMarkingScore;
            SimulationWarning = simulationWarning;
            ExtensionEntry = extensionEntry;
        }

        public static ExerciseEventReportItem CreateScenarioEvent(double time, ScenarioEvent scenarioEvent)
        {
            // A null scenarioEvent is accepted and produces an item whose payload fields are all
            // null.
            return new ExerciseEventReportItem(time, scenarioEvent, null, null, null, null, null);
        }

        public static ExerciseEventReportItem CreateUserSubmission(double time, IUserSubmission userSubmission)
        {
            return new ExerciseEventReportItem(time, null, userSubmission, null, null, null, null);
        }

        public static ExerciseEventReportItem CreateSessionMarkingComment(double time, SessionMarkingComment sessionMarkingComment)
        {
            return new ExerciseEventReportItem(time, null, null, sessionMarkingComment, null, null, null);
        }

        public static ExerciseEventReportItem CreateSessionMarkingScore(double time, SessionMarkingScore sessionMarkingScore)
        {
            return new ExerciseEventReportItem(time, null, null, null, sessionMarkingScore, null, null);
        }

        public static ExerciseEventReportItem CreateSimulationWarning(double time, SimulationWarning simulationWarning)
        {
            return new ExerciseEventReportItem(time, null, null, null, null, simulationWarning, null);
        }

        /// <summary>
        /// Named for comments, but it stores an ExtensionReportEntry in ExtensionEntry.
        /// </summary>
        public static ExerciseEventReportItem CreateExtensionComment(double time, ExtensionReportEntry extensionEntry) {
            return new ExerciseEventReportItem(time, null, null, null, null, null, extensionEntry);
        }
    }
}
