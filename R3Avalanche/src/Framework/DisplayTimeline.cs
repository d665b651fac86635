/*
 * Wraps the base timeline region with a copy constructor, a whole-content copy that raises one
 * AllItemsReplaced change event, and public add and modify calls that pass fixed false flags to
 * the base helpers.
 */
using R3.Avalanche.Types;

namespace R3.Avalanche.Framework
{
    public class DisplayTimeline : TimelineRegionBase
    {
        public DisplayTimeline()
        {
        }

        public DisplayTimeline(DisplayTimeline reference)
        {
            CopySafelyAcrossAppDomains(reference, this);
        }

        public void CopyDetailsFrom(string executorId, DisplayTimeline reference)
        {
            // Copying from itself returns early, so no copy happens and no change event is fired.
            if (this == reference)
                return;

            base.CopyDetailsFrom(executorId, reference);

            fireChangeEvent(executorId, TimelineChangeType.AllItemsReplaced, null);
        }

        public void AddItem(string executorId, ITimelineItem item, bool generateEvents)
        {
            addItem(executorId, item, false, generateEvents, false);
        }

        public void ModifyItem(string executorId, ITimelineItem newValue, bool generateEvents)
        {
            modifyItem(executorId, newValue, generateEvents, false);
        }
    }
}
