/*
 * Holds the state of a drag on the timeline: the item being dragged, the time and track under the
 * cursor, the snap settings and the region. It also works out two drop times from these fields.
 * AutomaticSnapTime chooses between the grid snap time and the raw cursor time.
 * FindFirstFreeSpotOnSameRow asks the region for a free slot when the cursor lands on time that
 * other items already use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public struct TimelineDragStatusInfo
    {
        public ITimelineItem ItemBeingDragged;
        public bool IsSnapEnabled;
        public int SnapIntervalInSeconds;
        public List<ITimelineItem> ItemsUnderCursor;
        public ITimelineRegion TimelineRegion;
        public TrackReference ProposedTrack;
        public double TimeUnderCursor;
        public double NearestGridSnapTime;
        public TimeSpan TimeSinceDragStart;

        public double AutomaticSnapTime
        {
            get
            {
                if (IsSnapEnabled)
                {
                    return NearestGridSnapTime;
                }
                return TimeUnderCursor;
            }
        }

        /// <summary>
        /// Queries the region on every read, so TimelineRegion and ItemBeingDragged must be set
        /// before this is read.
        /// </summary>
        public double FindFirstFreeSpotOnSameRow
        {
            get
            {
                var existingItems = TimelineRegion.GetItemsOverlappingTime(this.ProposedTrack, this.ItemBeingDragged.RowPlacement, this.TimeUnderCursor, this.ItemBeingDragged.UniqueItemId);
                if (existingItems.Any())
                {
                    var minStart = existingItems.Min(i => i.TimeInSeconds);
                    var maxEnd = existingItems.Max(i => i.TimeInSeconds + i.DurationInSeconds);
                    var halfWayPoint = MathUtils.Interpolate(minStart, maxEnd, 0.5);
                    // The slot under the cursor is included only when the cursor is past the point
                    // that Interpolate gives between the earliest start and latest end of the
                    // overlapping items, with factor 0.5.
                    var includeTimeSlotUnderCursor = TimeUnderCursor > halfWayPoint;
                    return TimelineRegion.GetFirstFreeTimeSlotOnSameRow(ProposedTrack, ItemBeingDragged.RowPlacement, TimeUnderCursor, IsSnapEnabled, includeTimeSlotUnderCursor, ItemBeingDragged.UniqueItemId);
                }
                // When no item overlaps the cursor time, the drop time falls back to
                // AutomaticSnapTime.
                return AutomaticSnapTime;
            }
        }
    }
}
