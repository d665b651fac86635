/*
 * Base for the observation item templates. Subclasses supply the icon and the item factory, while
 * this class limits placement to participant login tracks and sends items to the objectives review
 * timeline.
 */
using System;

using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
	[Serializable]
	public abstract class ManagedObservationItemTemplate : ITimelineItemTemplate
	{
		public abstract string IconNickname { get; }

		public abstract ITimelineItem CreateTimelineItemFromTemplate();

		public bool AllowAddToZone(ScenarioEventZone zone, out string reasonNotAllowed)
		{
			// Any zone other than Login is refused with an explanatory reason. On success the out
			// reason is set to null.
			if (zone != UserAssignedZoneTypes.Login)
			{
				reasonNotAllowed = "Only allowed on tracks for participants";
				return false;
			}
			reasonNotAllowed = null;
			return true;
		}
		public ScenarioEventZone RecommendedZone
		{
			get { return ScenarioEventZone.None; }
		}
		public string TargetTimelineName
		{
			// The target is the review extension's type name, so renaming that class changes this
			// value.
			get { return typeof(ObjectivesV1ReviewTimelineExtension).Name; }
		}
	}
}
