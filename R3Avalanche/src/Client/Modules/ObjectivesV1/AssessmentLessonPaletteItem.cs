/*
 * Defines the Lesson entry in the assessment palette: its name, icon, popup text and the template
 * used to create lesson items.
 */
using R3.Avalanche.Properties;
using R3.Avalanche.Timeline;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
	public class AssessmentLessonPaletteItem : PaletteItemModel, IAssessmentPaletteItem
	{
		public AssessmentLessonPaletteItem()
		{
			TemplateName = "Lesson";
			TemplateIcon = Resources.TemplateLesson;
			ItemTemplate = new AssessmentLessonItemTemplate();
			PopupTitle = "Lesson";
			PopupDescription = "Allows you to add a lesson learned to your assessment.";
			// Returns true for any scenario type, so the entry is always offered.
			SupportsScenarioType = _ => true;
			// 5200 is the highest of the three assessment entries shown, after Strength (5000) and
			// Improvement (5100).
			PalettePriority = 5200;
		}
	}
}
