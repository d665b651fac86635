/*
 * Supplies the template that creates a strength timeline item, wrapping a new AssessmentStrengthV1
 * in its view model, with the strength marking icon.
 */
using System;

using R3.Avalanche.Client.Framework;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
	[Serializable]
	public class AssessmentStrengthItemTemplate : ManagedObservationItemTemplate
	{
		public override string IconNickname
		{
			get { return TimelineIconIds.MarkingStrength; }
		}

		public override ITimelineItem CreateTimelineItemFromTemplate()
		{
			// Every call creates a new model, so separate items never share data through the
			// template.
			return new AssessmentStrengthV1TimelineItemViewModel(new AssessmentStrengthV1());
		}
	}
}
