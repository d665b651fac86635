/*
 * Declares the edit operations on timelines: adding, inserting, combining, moving, modifying,
 * removing, sliding and reordering items, plus changing region durations and inserting time. Every
 * method takes an executorId string first. Most methods target a single ITimelineRegion.
 * RemoveItems instead groups its items per region in a dictionary, and MoveAutoGenItem goes
 * through a generator.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Interface at the heart of the Timeline system. Implementations add and remove data,
	/// which provokes timeline events to fire to the attached ITimelineListener objects.
	/// </summary>
	public interface ITimelineController
	{
		void AddItem(string executorId, ITimelineRegion targetTimeline, ITimelineItem item, TrackReference track, double time, bool expandRegionToFit);

		/// <summary>
		/// Places the item by timeSlotIndex rather than by a time, and passes
		/// firstAvailableFallbackTime as a separate time value.
		/// </summary>
		void InsertItem(string executorId, ITimelineRegion targetTimeline, ITimelineItem item, TrackReference track, int timeSlotIndex, double duration, double firstAvailableFallbackTime);

		void CombineItem(string executorId, ITimelineRegion targetTimeline, ITimelineItem item, TrackReference track, double time);

		void MoveItem(string executorId, ITimelineRegion targetTimeline, ITimelineItem item, TrackReference track, double time, bool ignoreCollisions, List<ITimelineItem> collisionImmuneItems);

		void ModifyItem(string executorId, ITimelineRegion targetTimeline, ITimelineItem newValue);

		void BatchModifyItems(string executorId, ITimelineRegion targetTimeline, ITimelineItem[] updatedItems);

		void RemoveItems(string executorId, Dictionary<ITimelineRegion, List<ITimelineItem>> itemsPerRegion);

		/// <summary>
		/// Applies one duration value to every region in the array.
		/// </summary>
		void ModifyRegionDurations(String executorId, ITimelineRegion[] targetTimelines, double duration);

		/// <summary>
		/// Applies one deltaTime offset to every item in the array.
		/// </summary>
		void BatchItemSlide(String executorId, ITimelineRegion region, ITimelineItem[] itemsToSlide, double deltaTime);

		/// <summary>
		/// Identifies the item by its Guid rather than by reference, and positions it by slot
		/// index.
		/// </summary>
		void ReorderItem(string executorId, ITimelineRegion targetTimeline, Guid itemGuid, int insertBeforeTimeSlotIndex, bool moveAllItemsAtSameTimeSlot);

		void MoveAutoGenItem(string executorId, ITimelineItemAutoGenerator autoGenerator, Guid itemId, TrackReference newTrack, double newTime);

	    void InsertTimeToRegion(string executorId, ITimelineRegion targetRegion, double timeToInsertAt, double secondsToInsert, bool expandRegionToFit);
	}
}
