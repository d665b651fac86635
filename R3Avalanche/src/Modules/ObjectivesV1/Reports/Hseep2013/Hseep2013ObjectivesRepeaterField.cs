/*
 * Lists each scenario objective that has a non-blank description as numbered text, for a repeated
 * template field. Without scenario data the list is empty.
 */
using System.Collections.Generic;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Reporting.ContentElements;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013
{
    public class Hseep2013ObjectivesRepeaterField : IRepeaterContentTemplate
    {
        public string FieldName
        {
            get { return "REPEAT_HSEEP2013Objectives"; }
        }

        public string Description
        {
            get { return "Inserts a list of objectives, styled using the style applied to the template field e.g. a bullet list"; }
        }

        public IEnumerable<string> GetItems(IReportDataProvider dataProvider)
        {
            var scenarioData = dataProvider?.ScenarioCustomData.GetCustomData<ObjectivesV1ScenarioData>();

            var items = new List<string>();
            if (scenarioData == null)
            {
                return items;
            }

            foreach (var objective in scenarioData.Objectives)
            {
                if (!string.IsNullOrWhiteSpace(objective.Description))
                {
                    // The number comes from the count of items already added, so skipped blank
                    // objectives leave no gaps. For example, objectives "A", blank and "B" give
                    // "Objective 1 - A" and "Objective 2 - B".
                    items.Add($"Objective {items.Count + 1} - {objective.Description}");
                }
            }

            return items;
        }
    }
}
