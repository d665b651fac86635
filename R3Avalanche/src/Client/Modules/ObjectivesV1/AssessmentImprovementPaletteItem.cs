/*
 * Defines the Improvement entry offered in the assessment palette. It sets the entry's name, icon
 * and popup text, and the template it uses to create timeline items.
 */
using R3.Avalanche.Properties;
using R3.Avalanche.Timeline;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
	public class AssessmentImprovementPaletteItem : PaletteItemModel, IAssessmentPaletteItem
	{
		public AssessmentImprovementPaletteItem()
		{
			TemplateName = "Improvement";
			TemplateIcon = Resources.TemplateImprovement;
			ItemTemplate = new AssessmentImprovementItemTemplate();
			PopupTitle = "Improvement";
			PopupDescription = "Allows you to add an observed area for improvement to your assessment and optionally associate it with a particular capability from the scenario objectives.";
			// The predicate ignores its argument and returns true, so this entry is offered for
			// every scenario type.
			SupportsScenarioType = _ => true;
			// The shown palette items use 5000 for Strength, 5100 here and 5200 for Lesson.
			PalettePriority = 5100;
		}
	}
}
