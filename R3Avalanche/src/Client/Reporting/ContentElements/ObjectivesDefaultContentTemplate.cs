/*
 * Splits the exercise objectives text on '*', skips blank pieces and numbers the rest in order.
 * Each string is then inserted using the style applied to the repeater field.
 */
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Reporting;


namespace R3.Avalanche.Client.Reporting.ContentElements
{
    public class ObjectivesDefaultContentTemplate : IRepeaterContentTemplate
    {
        public string FieldName
        {
            get { return "REPEAT_OBJECTIVES"; }
        }

        public string Description
        {
            get
            {
                return "Inserts a list of objectives, styled using the style applied to the template field e.g. a bullet list";
            }
        }

        public IEnumerable<string> GetItems(IReportDataProvider dataProvider)
        {
            // Example: "*Plan*  *Act" splits into "", "Plan", "  ", "Act", giving "Objective 1 -
            // Plan" and "Objective 2 - Act". Pieces are not trimmed.
            var objectives = dataProvider.ExerciseObjectives.Split('*').ToList();
            var toReturn = new List<string>();
            foreach (var o in objectives)
            {
                if (string.IsNullOrWhiteSpace(o))
                {
                    continue;
                }

                // Numbering uses the count of items already added, so skipped blanks leave no
                // gaps.
                toReturn.Add($"Objective {toReturn.Count + 1} - {o}");
            }

            return toReturn;
        }
    }
}
