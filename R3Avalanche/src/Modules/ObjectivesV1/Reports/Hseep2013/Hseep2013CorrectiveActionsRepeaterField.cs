/*
 * Lists each assessment corrective action that has a non-blank description, followed by its
 * completion date, for a repeated template field. Without assessment data it returns an empty
 * list, and unlike the capabilities list it adds no placeholder.
 */
using System.Collections.Generic;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Reporting.ContentElements;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013
{
    public class Hseep2013CorrectiveActionsRepeaterField : IRepeaterContentTemplate
    {
        public string FieldName
        {
            get { return "REPEAT_HSEEP2013CorrectiveActions"; }
        }

        public string Description
        {
            get { return "Inserts a list of evaluated corrective actions, styled using the style applied to the template field e.g. a bullet list"; }
        }

        public IEnumerable<string> GetItems(IReportDataProvider dataProvider)
        {
            var assessmentData = dataProvider?.AssessmentCustomData.GetCustomData<ObjectivesV1AssessmentData>();

            var items = new List<string>();
            if (assessmentData == null)
            {
                return items;
            }

            foreach (var correctiveAction in assessmentData.CorrectiveActions)
            {
                if (!string.IsNullOrWhiteSpace(correctiveAction.Description))
                {
                    // The d format specifier produces the current culture's short date. The result
                    // reads as the description followed by "(Due: date)".
                    items.Add($"{correctiveAction.Description} (Due: {correctiveAction.CompletionDate:d})");
                }
            }

            return items;
        }
    }
}
