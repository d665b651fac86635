/*
 * Builds the core-capability table for the report. Each row pairs an objective with one of its
 * capabilities, and the capability's rating is placed in one of four rating columns. The scenario
 * data supplies the objectives and capabilities, and the assessment data supplies a rating keyed
 * by capability Guid. Both must be present to get any rows; otherwise the caller gets the table
 * with only its column headers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using R3.Avalanche.Client.Reporting.ContentElements;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Extensibility.Reporting.Docx;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013
{
    public class Hseep2013AnalysisOfCoreCapabilitiesTableTemplateField : ITableContentTemplate
    {
        public string FieldName
        {
            get { return "HSEEP2013CC"; }
        }

        public string Description
        {
            get { return "HSEEP 2013 Analysis of Core Capabilities table. Outputs capabilities grouped by objectives and what level the capability was performed."; }
        }

        public IEnumerable<string> AvailableColumns
        {
            get
            {
                return new List<string>
                {
                    "OBJECTIVE",
                    "CORECAPABILITY",
                    "WITHOUTCHALLENGES",
                    "SOMECHALLENGES",
                    "MAJORCHALLENGES",
                    "UNABLETOBEPERFORMED"
                };
            }
        }

        /// <summary>
        /// Columns are created from AvailableColumns, so their names and order match that list
        /// exactly. Each row array below must follow the same order.
        /// </summary>
        public DataTable GetDataTable(IReportDataProvider dataProvider)
        {
            // A null provider yields null here and leads to the empty-table return further down.
            var scenarioData = dataProvider?.ScenarioCustomData.GetCustomData<ObjectivesV1ScenarioData>();
            var assessmentData = dataProvider?.AssessmentCustomData.GetCustomData<ObjectivesV1AssessmentData>();

            var evalTable = new DataTable("HSEEP2013AnalysisOfCoreCapabilites");
            foreach (var col in AvailableColumns)
            {
                evalTable.Columns.Add(col, typeof(string));
            }

            // The columns are already added at this point, so a template still gets a table with
            // the expected headers and no rows.
            if (scenarioData == null || assessmentData == null)
            {
                return evalTable;
            }

            foreach (var objective in scenarioData.Objectives)
            {
                // Capabilities are matched to objectives by ObjectiveId. An objective with no
                // matching capability adds no row at all.
                var scenarioCapabilities =
                    scenarioData.Capabilities.Where(c => c.ObjectiveId == objective.Guid).ToList();

                var objectiveDescription = objective.Description;
                foreach (var scenarioCapability in scenarioCapabilities)
                {
                    // A capability that was never rated gets a null rating, which leaves all four
                    // rating cells empty.
                    string performanceRating = assessmentData.CapabilityRatings.ContainsKey(scenarioCapability.Guid)
                        ? assessmentData.CapabilityRatings[scenarioCapability.Guid]
                        : null;

                    // Only one of these four values can be non-empty: the column whose option
                    // equals the rating holds that option text. For example, a rating equal to
                    // SOME_CHALLENGES_OPTION fills only SOMECHALLENGES. A rating matching no
                    // option leaves every cell blank.
                    var wihoutChallenges = performanceRating == CapabilityRatingOptions.WITHOUT_CHALLENGES_OPTION ? CapabilityRatingOptions.WITHOUT_CHALLENGES_OPTION : String.Empty;
                    var majorChallenges = performanceRating == CapabilityRatingOptions.MAJOR_CHALLENGES_OPTION ? CapabilityRatingOptions.MAJOR_CHALLENGES_OPTION : String.Empty;
                    var someChallenges = performanceRating == CapabilityRatingOptions.SOME_CHALLENGES_OPTION ? CapabilityRatingOptions.SOME_CHALLENGES_OPTION : String.Empty;
                    var unableToBePerormed = performanceRating == CapabilityRatingOptions.UNABLE_TO_BE_PERFORMED_OPTION ? CapabilityRatingOptions.UNABLE_TO_BE_PERFORMED_OPTION : String.Empty;
                    // Values are listed in column order, so someChallenges comes before
                    // majorChallenges here even though the variables are declared in a different
                    // order.
                    evalTable.Rows.Add(new object[]
               {
                        objectiveDescription,
                        scenarioCapability.DescriptionForReports,
                        wihoutChallenges,
                        someChallenges,
                        majorChallenges,
                        unableToBePerormed
               });
                }
            }

            // All rows for one objective are added in a single inner loop, so they sit next to
            // each other in the table before the OBJECTIVE column is passed for merging.
            SimpleDocxWriter.MergeDataTableHierarchy(evalTable, new[] { "OBJECTIVE" });

            return evalTable;
        }
    }
}
