/*
 * Turns the objectives assessment stored in a report's custom JSON into timeline entries.
 * Strengths come first, then each area for improvement immediately followed by its corrective
 * actions, then lessons learned. Every entry carries its observation time, a caption and
 * background colour for its kind, and indent level 1. Nothing here sorts by time; the list keeps
 * this grouping.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Modules;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Modules.ObjectivesV1.AssessmentExtensions.ReportExtensions {
    public class ObjectivesV1ReportDataProviderExtension : IReportDataProviderExtension {
        public List<ExtensionReportEntry> GetReportTimelineEntries(IReportDataProvider reportData, JObject customData) {
            var assessmentData = customData.GetCustomData<ObjectivesV1AssessmentData>();
            // Null, not an empty list, signals that the report carries no data for this module.
            if (assessmentData == null) return null;

            // Uses the identity description for the login, falling back to the word Participant
            // when the provider returns null.
            var loginToString =
                new System.Func<string, string>(login => reportData.GetUserIdentityDescription(login, true) ?? "Participant");

            const int entryIndentLevel = 1;
            var entries = new List<ExtensionReportEntry>();

            foreach (var strength in assessmentData.Strengths) {
                entries.Add(new ExtensionReportEntry {
                    SessionTime = strength.ObservationTime,
                    EntryTitle = $"Strength - {loginToString(strength.AppliesToLogin)}",
                    EntryDetails = strength.ObservationStatement,
                    CaptionColor = System.Windows.Media.Colors.DarkGreen,
                    BackgroundColor = System.Windows.Media.Color.FromRgb(240, 255, 240),
                    IndentLevel = entryIndentLevel
                });
            }

            foreach (var improvement in assessmentData.Improvements) {
                entries.Add(new ExtensionReportEntry {
                    SessionTime = improvement.ObservationTime,
                    EntryTitle = $"Area for improvement - {loginToString(improvement.AppliesToLogin)}",
                    EntryDetails = improvement.ObservationStatement,
                    CaptionColor = System.Windows.Media.Colors.DarkRed,
                    BackgroundColor = System.Windows.Media.Color.FromRgb(255, 240, 240),
                    IndentLevel = entryIndentLevel
                });

                // Corrective actions are matched to the improvement by its Guid and stamped with
                // the improvement's observation time, so they sit at the same moment on the
                // timeline. An action whose ImprovementId matches no improvement is never listed.
                foreach (var ca in assessmentData.CorrectiveActions.Where(ca => ca.ImprovementId == improvement.Guid).ToList()) {
                    entries.Add(new ExtensionReportEntry {
                        SessionTime = improvement.ObservationTime,
                        EntryTitle = "Corrective action",
                        EntryDetails = ca.Description,
                        CaptionColor = System.Windows.Media.Colors.Purple,
                        BackgroundColor = System.Windows.Media.Color.FromRgb(255, 241, 252),
                        IndentLevel = entryIndentLevel
                    });
                }
            }

            // Lessons use their Description as details, unlike strengths and improvements, which
            // use ObservationStatement.
            foreach (var lesson in assessmentData.Lessons) {
                entries.Add(new ExtensionReportEntry {
                    SessionTime = lesson.ObservationTime,
                    EntryTitle = $"Lesson learned - {loginToString(lesson.AppliesToLogin)}",
                    EntryDetails = lesson.Description,
                    CaptionColor = System.Windows.Media.Colors.DarkGoldenrod,
                    BackgroundColor = System.Windows.Media.Color.FromRgb(255, 250, 235),
                    IndentLevel = entryIndentLevel
                });
            }

            return entries;
        }
    }
}
