/*
 * Receives timeline change notices that name the source, the change type and the changed item.
 */
namespace R3.Avalanche.Types
{
	public interface ITimelineChangeTarget
	{
		void HandleTimelineChanged(string changeSource, TimelineChangeType changeType, ITimelineItem changedItem);
	}
}
