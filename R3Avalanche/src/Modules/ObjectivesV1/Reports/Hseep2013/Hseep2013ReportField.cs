/*
 * Fills a report placeholder in a Word document with one level-2 heading per scenario objective
 * and, under it, a level-3 heading per capability tied to that objective, followed by that
 * capability's strengths, areas for improvement and lessons learned. InsertContent walks the
 * objectives; writeObjective pulls scenario and assessment custom data from the provider and picks
 * the objective's capabilities; writeCapability filters assessment entries by capability Guid
 * through the three get helpers. All text goes through SimpleDocxWriter at the same placeholder in
 * call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Reporting.ContentElements;
using R3.Avalanche.Extensibility.Reporting.Docx;
using R3.Avalanche.Framework;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013
{
    internal class Hseep2013ReportField : IDocxContentTemplate, IReportFieldTemplate
    {
        public string FieldName
        {
            get { return "Template_HSEEP2013_ObjectivesAndCapabilities"; }
        }

        public string Description
        {
            get { return "Outputs multiple headings of structured objective -> capability -> strengths and areas for improvement."; }
        }

        /// <summary>
        /// A null provider or missing objectives scenario data produces no output at all; otherwise
        /// objectives are written in the order the list holds them.
        /// </summary>
        public void InsertContent(MainDocumentPart mainDocumentPart, DocumentFormat.OpenXml.OpenXmlElement placeholder, IReportDataProvider dataProvider)
        {
            var scenarioData = dataProvider?.ScenarioCustomData.GetCustomData<ObjectivesV1ScenarioData>();
            if (scenarioData == null)
            {
                return;
            }

            foreach (var objective in scenarioData.Objectives)
            {
                writeObjective(mainDocumentPart, placeholder, objective, dataProvider);
            }
        }

        /// <summary>
        /// Returns an empty list rather than null when no assessment data is given, so callers can
        /// test Any without a null check; otherwise keeps only improvements whose CapabilityId
        /// equals the given Guid.
        /// </summary>
        private static List<AssessmentImprovementV1> getImprovementsForCapability(Guid capabilityId, ObjectivesV1AssessmentData assessmentData)
        {
            var improvements = new List<AssessmentImprovementV1>();
            if (assessmentData == null)
            {
                return improvements;
            }

            improvements = assessmentData.Improvements.Where(n => capabilityId.Equals(n.CapabilityId)).ToList();
            return improvements;
        }

        /// <summary>
        /// Same filter as the improvements helper but declared as IEnumerable; the value actually
        /// returned is still a List.
        /// </summary>
        private static IEnumerable<AssessmentStrengthV1> getStrengthsForCapability(Guid capabilityId, ObjectivesV1AssessmentData assessmentData)
        {
            var strengths = new List<AssessmentStrengthV1>();
            if (assessmentData == null)
            {
                return strengths;
            }

            strengths = assessmentData.Strengths.Where(n => capabilityId.Equals(n.CapabilityId)).ToList();
            return strengths;
        }

        /// <summary>
        /// Lessons are matched to a capability the same way, by Guid equality on CapabilityId, and
        /// are never null.
        /// </summary>
        private static List<AssessmentLessonV1> getLessonsForCapability(Guid capabilityId, ObjectivesV1AssessmentData assessmentData)
        {
            var lessons = new List<AssessmentLessonV1>();
            if (assessmentData == null)
            {
                return lessons;
            }

            lessons = assessmentData.Lessons.Where(n => capabilityId.Equals(n.CapabilityId)).ToList();
            return lessons;
        }

        private static void writeObjective(MainDocumentPart mainDocumentPart, DocumentFormat.OpenXml.OpenXmlElement placeholder, ScenarioObjectiveV1 scenarioObjective,
                                           IReportDataProvider dataProvider)
        {
            // The heading is written before the data check below, so an objective still gets its
            // heading when assessment data is missing, with nothing after it.
            SimpleDocxWriter.WriteHeadingParagraph(mainDocumentPart, placeholder, $"Objective: {scenarioObjective.Description}", 2);

            // Scenario data is read from the provider again here rather than passed in from
            // InsertContent.
            var scenarioData = dataProvider.ScenarioCustomData.GetCustomData<ObjectivesV1ScenarioData>();
            var assessmentData = dataProvider.AssessmentCustomData.GetCustomData<ObjectivesV1AssessmentData>();
            if (scenarioData == null || assessmentData == null)
            {
                return;
            }

            var scenarioCapabilities = scenarioData.Capabilities;

            // This intro sentence is written once per objective, even when no capability belongs
            // to it.
            SimpleDocxWriter.WriteTextParagraph(mainDocumentPart, placeholder, $@"The strengths and areas for improvement for each core capability aligned to this objective are described in this section.", BodyText);

            // Only capabilities whose ObjectiveId equals this objective's Guid are written; a
            // capability whose ObjectiveId matches no objective never appears in the output.
            foreach (var capability in scenarioCapabilities.Where(c => c.ObjectiveId == scenarioObjective.Guid))
            {
                writeCapability(mainDocumentPart, placeholder, capability, assessmentData);
            }
        }

        private static void writeCapability(MainDocumentPart mainDocumentPart, DocumentFormat.OpenXml.OpenXmlElement placeholder, ScenarioCapabilityV1 capability, ObjectivesV1AssessmentData assessmentData)
        {
            // Sections follow in a fixed order: strengths, then areas for improvement, then
            // lessons; a section with no entries is left out, so a capability with none of them
            // gets only this heading.
            SimpleDocxWriter.WriteHeadingParagraph(mainDocumentPart, placeholder, $"Capability: {capability.DescriptionForReports}", 3);

            var strengths = getStrengthsForCapability(capability.Guid, assessmentData);
            // The as-cast does not match the List the helper returns, so ToArray copies it once
            // and Any and the loop then read the same array.
            var enumerable = strengths as AssessmentStrengthV1[] ?? strengths.ToArray();
            if (enumerable.Any())
            {
                // When CapabilityLevel is null the bracketed text "[full or partial]" is printed
                // in its place, giving "The [full or partial] capability level can be
                // attributed...".
                SimpleDocxWriter.WriteTextParagraph(mainDocumentPart, placeholder, $@"The {capability.CapabilityLevel ?? "[full or partial]"} capability level can be attributed to the following strengths:", BodyText);

                foreach (var strengthDetails in enumerable)
                {
                    SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Strength", strengthDetails.ObservationStatement, Heading4Character, BodyText);
                }
            }

            var improvements = getImprovementsForCapability(capability.Guid, assessmentData);
            if (improvements.Any())
            {
                SimpleDocxWriter.WriteTextParagraph(mainDocumentPart, placeholder, $@"The following areas require improvement to achieve the full capability level:", BodyText);

                foreach (var improvementDetails in improvements)
                {
                    SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Area for improvement", improvementDetails.ObservationStatement, Heading4Character, BodyText);
                    // Reference and Analysis lines are written only when they hold non-whitespace
                    // text, so one improvement yields one, two or three labelled lines.
                    if (!string.IsNullOrWhiteSpace(improvementDetails.Reference))
                    {
                        SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Reference", improvementDetails.Reference, Heading4Character, BodyText);
                    }

                    if (!string.IsNullOrWhiteSpace(improvementDetails.Analysis))
                    {
                        SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Analysis", improvementDetails.Analysis, Heading4Character, BodyText);
                    }
                }
            }

            var lessons = getLessonsForCapability(capability.Guid, assessmentData);
            if (lessons.Any())
            {
                SimpleDocxWriter.WriteTextParagraph(mainDocumentPart, placeholder, $@"The following lessons were learned related to this capability level:", BodyText);

                foreach (var lessonDetails in lessons)
                {
                    // Lessons print their Description, whereas strengths and improvements print
                    // ObservationStatement.
                    SimpleDocxWriter.WriteInlineHeadingAndTextParagraph(mainDocumentPart, placeholder, "Lesson learned", lessonDetails.Description, Heading4Character, BodyText);
                }
            }
        }

        /// <summary>
        /// Style ids handed to SimpleDocxWriter: BodyText for paragraphs and Heading4Char for the
        /// inline label in front of each item's text.
        /// </summary>
        private const string BodyText = "BodyText";
        private const string Heading4Character = "Heading4Char";
    }
}
