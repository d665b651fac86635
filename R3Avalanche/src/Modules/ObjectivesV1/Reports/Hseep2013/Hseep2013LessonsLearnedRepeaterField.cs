/*
 * Lists each assessment lesson that has a non-blank description, for a repeated template field.
 * The role description of the lesson's AppliesToLogin user is appended in parentheses when the
 * provider returns one. Without assessment data the list is empty.
 */
using System.Collections.Generic;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Reporting.ContentElements;
using R3.Avalanche.Reporting;

namespace R3.Avalanche.Modules.ObjectivesV1.Reports.Hseep2013
{
    public class Hseep2013LessonsLearnedRepeaterField : IRepeaterContentTemplate
    {
        public string FieldName
        {
            get { return "REPEAT_HSEEP2013LessonsLearned"; }
        }

        public string Description
        {
            get { return "Inserts a list of lessons learned as a result of the exercise, styled using the style applied to the template field e.g. a bullet list"; }
        }

        public IEnumerable<string> GetItems(IReportDataProvider dataProvider)
        {
            var assessmentData = dataProvider?.AssessmentCustomData.GetCustomData<ObjectivesV1AssessmentData>();

            var items = new List<string>();
            if (assessmentData == null)
            {
                return items;
            }

            foreach (var lesson in assessmentData.Lessons)
            {
                if (!string.IsNullOrWhiteSpace(lesson.Description))
                {
                    // The role lookup happens only for lessons that are kept, so blank lessons
                    // cause no lookup.
                    var roleDesc = dataProvider.GetUserRoleDescription(lesson.AppliesToLogin);
                    // A null role leaves the description as it is. Otherwise two spaces and the
                    // role in parentheses follow it.
                    var roleDescStr = roleDesc != null ? $"  ({roleDesc})" : "";
                    items.Add($"{lesson.Description}{roleDescStr}");
                }
            }

            return items;
        }
    }
}
