/*
 * Defines the Strength entry in the assessment palette, setting its name, icon, popup text and the
 * template used to create strength items.
 */
using R3.Avalanche.Properties;
using R3.Avalanche.Timeline;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
	public class AssessmentStrengthPaletteItem : PaletteItemModel, IAssessmentPaletteItem
	{
		public AssessmentStrengthPaletteItem()
		{
			TemplateName = "Strength";
			TemplateIcon = Resources.TemplateStrength;
			ItemTemplate = new AssessmentStrengthItemTemplate();
			PopupTitle = "Strength";
			PopupDescription = "Allows you to add an observed strength to your assessment and optionally associate it with a particular capability from the scenario objectives.";
 			// The predicate discards its argument and returns true, so every scenario type shows
 			// this entry.
 			SupportsScenarioType = _ => true;
			// 5000 is the lowest of the shown assessment entries, against 5100 for Improvement and
			// 5200 for Lesson.
			PalettePriority = 5000;
		}
	}
}
