/*
 * Lists the description of each scenario capability as text for a repeated template field.
 * Capabilities flagged IsObjectiveDefault and blank descriptions are skipped. A missing provider
 * or scenario data gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Reporting.ContentElements;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013
{
    public class Hseep2013CapabilitiesRepeaterField : IRepeaterContentTemplate
    {
        public string FieldName
        {
            get { return "REPEAT_HSEEP2013Capabilities"; }
        }

        public string Description
        {
            get { return "Inserts a list of capabilities, styled using the style applied to the template field e.g. a bullet list"; }
        }

        public IEnumerable<string> GetItems(IReportDataProvider dataProvider)
        {
            var scenarioData = dataProvider?.ScenarioCustomData.GetCustomData<ObjectivesV1ScenarioData>();

            var items = new List<string>();
            if (scenarioData == null)
            {
                return items;
            }

            // Capabilities flagged IsObjectiveDefault are left out of this list.
            foreach (var capabilitiy in scenarioData.Capabilities.Where(c => !c.IsObjectiveDefault))
            {
                if (!string.IsNullOrWhiteSpace(capabilitiy.Description))
                {
                    items.Add(capabilitiy.Description);
                }
            }

            // When scenario data exists but nothing qualifies, a single placeholder item is
            // returned so the list is not empty.
            if (!items.Any())
            {
                items.Add("None provided");
            }
            return items;
        }
    }
}
