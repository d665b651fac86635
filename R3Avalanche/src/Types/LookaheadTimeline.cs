/*
 * Rebuilds a timeline region from a LookaheadInfo: the upcoming items replace the current items,
 * occurred items not yet present are added back, one AllItemsReplaced event is raised, and the
 * region's duration is moved when the remaining time no longer matches.
 */
using System;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class LookaheadTimeline : TimelineRegionBase
	{
        public void UpdateToReflectLookaheadInfo(string executorId, LookaheadInfo upcomingInfo, double currentTime)
		{
			// Works on a copy taken under the sharing read lock, so remote updates during the
			// rebuild do not change the lists being enumerated.
			upcomingInfo = upcomingInfo.Clone();
			
			var futureEvents = upcomingInfo.UpcomingEvents;
			
			setTimelineItems(executorId, futureEvents, false, false);

			if (upcomingInfo.AlreadyOccurredEvents != null)
			{
				// add already occurred events back on
				foreach (var i in upcomingInfo.AlreadyOccurredEvents)
				{
					// Skips occurred items whose Guid is already on the timeline, so nothing is
					// added twice.
					if (getItemByGuid(i.UniqueItemId) == null)
					{
						addItem(executorId, i, false, false, false);
					}
				}
			}

			fireChangeEvent(executorId, TimelineChangeType.AllItemsReplaced, null);

			// duration is an end time while RemainingDuration counts from now. For example, at
			// currentTime 30 with duration 100 the expected remaining time is 70; if the info
			// reports 90, duration becomes 120 and DurationChanged is fired.
			if (upcomingInfo.RemainingDuration != duration - currentTime)
			{
				// duration was changed
				duration = upcomingInfo.RemainingDuration + currentTime;
				fireChangeEvent(executorId, TimelineChangeType.DurationChanged, null);
			}
		}
	}
}
