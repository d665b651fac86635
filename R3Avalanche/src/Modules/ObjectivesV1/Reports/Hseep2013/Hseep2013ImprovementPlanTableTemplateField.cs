/*
 * Builds the improvement-plan table, with one row for each corrective action under each
 * improvement of each scenario capability. An improvement with no corrective actions gets one row
 * with blank action columns. Capabilities are numbered in scenario order, and observations are
 * numbered within their capability. The capability and observation text repeats across rows, and
 * those two columns are passed to the docx writer for merging.
 */
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Client.Reporting.ContentElements;
using R3.Avalanche.Client.Framework;
using System.Data;
using R3.Avalanche.Extensibility.Reporting.Docx;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013
{
    public class Hseep2013ImprovementPlanTableTemplateField : ITableContentTemplate
    {
        public string FieldName
        {
            get { return "HSEEP2013IP"; }
        }

        public string Description
        {
            get { return "Returns a formatted list of objectives from the scenario"; }
        }

        public IEnumerable<string> AvailableColumns
        {
            get
            {
                return new List<string>
                {
                    "CAPABILITY",
                    "OBSERVATION",
                    "CORRECTIVEACTION",
                    "CAPABILITYELEMENT",
                    "RESPONSIBLEAGENCY",
                    "AGENCYPOC",
                    "STARTDATE",
                    "COMPLETIONDATE"
                };
            }
        }

        /// <summary>
        /// Returns a table with the headers only when either the scenario data or the assessment
        /// data is missing.
        /// </summary>
        public DataTable GetDataTable(IReportDataProvider dataProvider)
        {
            var scenarioData = dataProvider?.ScenarioCustomData.GetCustomData<ObjectivesV1ScenarioData>();
            // Unlike the scenario lookup, this one also tolerates a null AssessmentCustomData.
            var assessmentData = dataProvider?.AssessmentCustomData?.GetCustomData<ObjectivesV1AssessmentData>();

            var evalTable = new DataTable("HSEEP2013ImprovementPlan");
            int objectiveIdx;
            foreach (var col in AvailableColumns)
            {
                evalTable.Columns.Add(col, typeof(string));
            }

            if (scenarioData == null || assessmentData == null)
            {
                return evalTable;
            }

            // For now this only works for PTTs which require objectives be listed closest to their capabilities as the exercise itself will be in a dynamic format
            objectiveIdx = 1;
            // objectiveIdx advances for every capability, including those with no improvements,
            // which add no rows. So if the first capability has none, the first visible label
            // still reads 2.
            foreach (var scenarioCapability in scenarioData.Capabilities)
            {
                // Observation numbering restarts at 1 for each capability.
                var capIdx = 1;
                var improvements = assessmentData.Improvements.Where(c => c.CapabilityId == scenarioCapability.Guid);
                // The label prefix depends on the IsObjectiveDefault flag: Objective N for a
                // flagged capability and Core Capability N for others. Both kinds share the same
                // counter.
                var objectiveDescription = scenarioCapability.IsObjectiveDefault
                    ? $"Objective {objectiveIdx}: {scenarioCapability.DescriptionForReportWhenObjectiveNotSeen}"
                    : $"Core Capability {objectiveIdx}: {scenarioCapability.DescriptionForReportWhenObjectiveNotSeen}";

                foreach (var improvement in improvements)
                {
                    // Corrective actions are linked to an improvement by ImprovementId and are
                    // materialised once so that Any and the loop do not enumerate them twice.
                    var corrActsInProgress = assessmentData.CorrectiveActions.Where(c => c.ImprovementId == improvement.Guid).ToList();
                    var improvementDesc = $"{capIdx}. {improvement.ObservationStatement}";

                    // Every row for an improvement repeats the same capability and observation
                    // text, which is what the hierarchy merge at the end relies on.
                    if (corrActsInProgress.Any())
                    {
                        // for each corrective action
                        foreach (var corrActInProgress in corrActsInProgress)
                        {
                            // StartDate and CompletionDate are written with ToShortDateString, in
                            // the current culture's short date format.
                            evalTable.Rows.Add(new object[]
                            {
                                objectiveDescription,
                                improvementDesc,
                                corrActInProgress.Description,
                                corrActInProgress.CapabilityElement,
                                corrActInProgress.PrimaryResponsibleOrganization,
                                corrActInProgress.OrganizationPointOfContact,
                                corrActInProgress.StartDate.ToShortDateString(),
                                corrActInProgress.CompletionDate.ToShortDateString()
                            });
                        }
                    }
                    else
                    {
                        // otherwise add a row with no corrective action details
                        evalTable.Rows.Add(new object[]
                        {
                                objectiveDescription,
                                improvementDesc,
                                string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty
                        });
                    }
                    // capIdx advances once per improvement, not once per row. An improvement with
                    // three corrective actions still uses a single number.
                    capIdx++;
                }
                objectiveIdx++;
            }

            // Rows are grouped first by CAPABILITY and then by OBSERVATION, matching the order in
            // which the nested loops add them.
            SimpleDocxWriter.MergeDataTableHierarchy(evalTable, new[] { "CAPABILITY", "OBSERVATION" });

            return evalTable;
        }
    }
}
