/*
 * Supplies the template that creates a lesson timeline item, wrapping a new AssessmentLessonV1 in
 * its view model, with the lesson marking icon.
 */
using System;

using R3.Avalanche.Client.Framework;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
	[Serializable]
	public class AssessmentLessonItemTemplate : ManagedObservationItemTemplate
	{
		public override string IconNickname
		{
			get { return TimelineIconIds.MarkingLesson; }
		}

		public override ITimelineItem CreateTimelineItemFromTemplate()
		{
			// Each call creates a new model, so items created from one template share no data.
			return new AssessmentLessonV1TimelineItemViewModel(new AssessmentLessonV1());
		}
	}
}
