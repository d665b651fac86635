/*
 * Lists each assessment improvement that has a non-blank observation statement, for a repeated
 * template field. The role description of the improvement's AppliesToLogin user is appended in
 * parentheses when the provider returns one. Without assessment data the list is empty.
 */
using System.Collections.Generic;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Reporting.ContentElements;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013
{
    public class Hseep2013ImprovementsRepeaterField : IRepeaterContentTemplate
    {
        public string FieldName
        {
            get { return "REPEAT_HSEEP2013Improvements"; }
        }

        public string Description
        {
            get { return "Inserts a list of evaluated areas for improvement, styled using the style applied to the template field e.g. a bullet list"; }
        }

        public IEnumerable<string> GetItems(IReportDataProvider dataProvider)
        {
            var assessmentData = dataProvider?.AssessmentCustomData.GetCustomData<ObjectivesV1AssessmentData>();

            var items = new List<string>();
            if (assessmentData == null)
            {
                return items;
            }

            foreach (var improvement in assessmentData.Improvements)
            {
                if (!string.IsNullOrWhiteSpace(improvement.ObservationStatement))
                {
                    // This is the first point where the provider itself is used, and it is reached
                    // only after the assessment data lookup succeeded.
                    var roleDesc = dataProvider.GetUserRoleDescription(improvement.AppliesToLogin);
                    // A null role adds nothing. Otherwise two spaces and the role in parentheses
                    // are appended, giving text such as "statement  (role)".
                    var roleDescStr = roleDesc != null ? $"  ({roleDesc})" : "";
                    items.Add($"{improvement.ObservationStatement}{roleDescStr}");
                }
            }

            return items;
        }
    }
}
