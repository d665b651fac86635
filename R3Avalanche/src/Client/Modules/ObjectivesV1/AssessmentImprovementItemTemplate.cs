/*
 * Supplies the template that creates an improvement timeline item, wrapping a new
 * AssessmentImprovementV1 model in its view model, and marks it with the improvement icon.
 */
using System;

using R3.Avalanche.Client.Framework;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
	[Serializable]
	public class AssessmentImprovementItemTemplate : ManagedObservationItemTemplate
	{
		public override string IconNickname
		{
			get { return TimelineIconIds.MarkingImprovement; }
		}

		public override ITimelineItem CreateTimelineItemFromTemplate()
		{
			// Each call builds a new model object, so items created from the same template share
			// no data.
			return new AssessmentImprovementV1TimelineItemViewModel(new AssessmentImprovementV1());
		}
	}
}
