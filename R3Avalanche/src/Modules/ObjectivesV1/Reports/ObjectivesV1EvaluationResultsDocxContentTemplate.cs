/*
 * Writes the objectives evaluation section of a Word report at a placeholder element.
 * InsertContent reads the scenario's objectives and writes a heading for each one. Under it come
 * every capability whose ObjectiveId matches, each with the strengths and areas for improvement
 * whose CapabilityId equals that capability's Guid. Observations whose CapabilityId is Guid.Empty
 * belong to no capability and are written last under Additional Observations. All output goes
 * through SimpleDocxWriter at the same placeholder, so the document order follows the order of the
 * calls here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Reporting.ContentElements;
using R3.Avalanche.Extensibility.Reporting;
using R3.Avalanche.Extensibility.Reporting.Docx;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports {
    public class ObjectivesV1EvaluationResultsDocxContentTemplate : IDocxContentTemplate, IReportFieldTemplate {
        /// <summary>
        /// Paragraph style names passed by name to SimpleDocxWriter; the bullet styles further down
        /// are passed as literals.
        /// </summary>
        private const string BodyTextStyle = "Normal";
        private const string BoldBodyTextStyle = "Bold";

        private const string Heading4Character = "Heading4Char";

        public string FieldName => "ObjectivesV1EvaluationResults";

        public string Description =>
            "Inserts a section of the document outlining the objectives and capabilities, with evaluation feedback for each item.";

        /// <summary>
        /// A null provider or missing scenario data writes nothing at all. Missing assessment data
        /// still lets each objective heading through, because writeObjective checks for it only
        /// after writing the heading.
        /// </summary>
        public void InsertContent(MainDocumentPart mainDocumentPart, OpenXmlElement placeholder, IReportDataProvider dataProvider) {
            var scenarioData = dataProvider?.ScenarioCustomData.GetCustomData<ObjectivesV1ScenarioData>();
            if (scenarioData == null) return;

            foreach (var objective in scenarioData.Objectives) {
                writeObjective(mainDocumentPart, placeholder, objective, dataProvider);
            }

            writeGeneralFeedback(mainDocumentPart, placeholder, dataProvider);
        }

        /// <summary>
        /// Returns an empty list when there is no assessment data, so callers can test and loop
        /// without null checks. Passing Guid.Empty selects the observations tied to no capability,
        /// which writeGeneralFeedback relies on.
        /// </summary>
        private static List<AssessmentImprovementV1> getImprovementsForCapability(Guid capabilityId,
            ObjectivesV1AssessmentData assessmentData) {

            var improvements = new List<AssessmentImprovementV1>();
            if (assessmentData == null) return improvements;

            improvements = assessmentData.Improvements.Where(n => capabilityId.Equals(n.CapabilityId)).ToList();

            return improvements;
        }

        /// <summary>
        /// Same filter as the improvements lookup, applied to strengths; callers materialise the
        /// result with ToList before testing it.
        /// </summary>
        private static IEnumerable<AssessmentStrengthV1> getStrengthsForCapability(Guid capabilityId,
             ObjectivesV1AssessmentData assessmentData) {

            var strengths = new List<AssessmentStrengthV1>();
            if (assessmentData == null) return strengths;

            strengths = assessmentData.Strengths.Where(n => capabilityId.Equals(n.CapabilityId)).ToList();

            return strengths;
        }

        private static void writeObjective(MainDocumentPart mainDocumentPart, OpenXmlElement placeholder,
            ScenarioObjectiveV1 scenarioObjective, IReportDataProvider dataProvider) {
            // The heading is written before the data check below, so it appears even when
            // assessment data is missing and nothing follows it.
            SimpleDocxWriter.WriteHeadingParagraph(mainDocumentPart, placeholder, $"Objective: {scenarioObjective.Description}", 2);

            // Custom data is read again for each objective rather than passed down from
            // InsertContent.
            var scenarioData = dataProvider.ScenarioCustomData.GetCustomData<ObjectivesV1ScenarioData>();
            var assessmentData = dataProvider.AssessmentCustomData.GetCustomData<ObjectivesV1AssessmentData>();
            if (scenarioData == null || assessmentData == null) return;

            var capabilities = scenarioData.Capabilities;

            SimpleDocxWriter.WriteTextParagraph(mainDocumentPart, placeholder,
                "The evaluation of each capability aligned to this objective appear below.", BodyTextStyle);

            // A capability whose ObjectiveId matches no objective is never written here. Its
            // observations then appear nowhere in this section unless their CapabilityId is
            // Guid.Empty.
            foreach (var capability in capabilities.Where(c => c.ObjectiveId == scenarioObjective.Guid)) {
                writeCapability(mainDocumentPart, placeholder, capability, assessmentData);
            }
        }

        private static void writeCapability(MainDocumentPart mainDocumentPart, OpenXmlElement placeholder,
            ScenarioCapabilityV1 capability, ObjectivesV1AssessmentData assessmentData) {
            // The objective's default capability is titled General instead of by its description.
            var capabilityTitle = capability.IsObjectiveDefault
                ? "Capability: General"
                : $"Capability: {capability.Description}";

            SimpleDocxWriter.WriteHeadingParagraph(mainDocumentPart, placeholder, capabilityTitle, 3);

            // A blank or whitespace level is treated as no level. This flag also selects the
            // wording of the introductions below.
            var hasCapabilityLevel = !string.IsNullOrWhiteSpace(capability.CapabilityLevel);
            if (hasCapabilityLevel) {
                SimpleDocxWriter.WriteTextParagraph(mainDocumentPart, placeholder, $"This capability was evaluated as being at {capability.CapabilityLevel} level", BoldBodyTextStyle);
            }

            var strengths = getStrengthsForCapability(capability.Guid, assessmentData).ToList();
            var improvements = getImprovementsForCapability(capability.Guid, assessmentData);

            // With neither strengths nor improvements, one fallback sentence replaces both
            // subsections.
            if (!strengths.Any() && !improvements.Any()) {
                var defaultText = $"No specific feedback for this capability.";
                SimpleDocxWriter.WriteTextParagraph(mainDocumentPart, placeholder, defaultText, BodyTextStyle);
                return;
            }

            if (strengths.Any()) {
                // With a level, strengths are framed as the reason for it; without one, they are
                // simply listed.
                var text = hasCapabilityLevel
                    ? "This evaluation can be attributed to the following strengths:"
                    : "The following strengths were identified relating to this capability:";

                SimpleDocxWriter.WriteTextParagraph(mainDocumentPart, placeholder, text, BodyTextStyle);

                foreach (var strength in strengths) {
                    SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Strength",
                        strength.ObservationStatement, BoldBodyTextStyle, "BulletPoint-Strength");
                }
            }

            if (improvements.Any()) {
                var text = hasCapabilityLevel
                    ? "The following areas require improvement to achieve the full capability level:"
                    : "The following areas for improvement were identified relating to this capability:";

                SimpleDocxWriter.WriteTextParagraph(mainDocumentPart, placeholder, text, BodyTextStyle);

                // Each improvement bullet is followed by its Reference line and then its Analysis
                // line, each written only when not blank.
                foreach (var improvement in improvements) {
                    SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Area for improvement",
                        improvement.ObservationStatement, BoldBodyTextStyle, "BulletPoint-Improvement");

                    if (!string.IsNullOrWhiteSpace(improvement.Reference)) {
                        SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Reference",
                            improvement.Reference, BoldBodyTextStyle, "BulletPoint-FeedbackAdditional");
                    }

                    if (!string.IsNullOrWhiteSpace(improvement.Analysis)) {
                        SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Analysis",
                            improvement.Analysis, BoldBodyTextStyle, "BulletPoint-FeedbackAdditional");
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the bullet output of writeCapability for the unassigned observations, without
        /// the level wording, and writes nothing at all when there are none. Scenario data is
        /// required here even though only the assessment data is read.
        /// </summary>
        private void writeGeneralFeedback(MainDocumentPart mainDocumentPart, OpenXmlElement placeholder, IReportDataProvider dataProvider) {
            var scenarioData = dataProvider.ScenarioCustomData.GetCustomData<ObjectivesV1ScenarioData>();
            var assessmentData = dataProvider.AssessmentCustomData.GetCustomData<ObjectivesV1AssessmentData>();
            if (scenarioData == null || assessmentData == null) return;

            var strengths = getStrengthsForCapability(Guid.Empty, assessmentData).ToList();
            var improvements = getImprovementsForCapability(Guid.Empty, assessmentData).ToList();

            if (!strengths.Any() && !improvements.Any()) return;

            // The section heading is level 2, the same as objective headings, so it stands beside
            // them rather than under the last objective.
            SimpleDocxWriter.WriteHeadingParagraph(mainDocumentPart, placeholder, "Additional Observations", 2);
            SimpleDocxWriter.WriteTextParagraph(mainDocumentPart, placeholder, "The following additional observations were identified:",
                BodyTextStyle);

            if (strengths.Any()) {
                foreach (var strength in strengths) {
                    SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Strength",
                        strength.ObservationStatement, BoldBodyTextStyle, "BulletPoint-Strength");
                }
            }

            if (improvements.Any()) {
                foreach (var improvement in improvements) {
                    SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Area for improvement",
                        improvement.ObservationStatement, BoldBodyTextStyle, "BulletPoint-Improvement");

                    if (!string.IsNullOrWhiteSpace(improvement.Reference)) {
                        SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Reference",
                            improvement.Reference, BoldBodyTextStyle, "BulletPoint-FeedbackAdditional");
                    }

                    if (!string.IsNullOrWhiteSpace(improvement.Analysis)) {
                        SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Analysis",
                            improvement.Analysis, BoldBodyTextStyle, "BulletPoint-FeedbackAdditional");
                    }
                }
            }
        }
    }
}
