/*
 * Holds the maximum timeline duration and two comparison methods for timeline items, one ordering
 * by TimeInSeconds and one by UniqueItemId.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public static class TimelineUtils
    {
        public const float MAXIMUM_DURATION_IN_SEC = 86400; // 24 Hours

        public static int TimelineItemSorter(ITimelineItem a, ITimelineItem b)
        {
            return Comparer<double>.Default.Compare(a.TimeInSeconds, b.TimeInSeconds);
        }

        public static int TimelineItemSorterByGuid(ITimelineItem a, ITimelineItem b)
        {
            return Comparer<Guid>.Default.Compare(a.UniqueItemId, b.UniqueItemId);
        }
    }
}
