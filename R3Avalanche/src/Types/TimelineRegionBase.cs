using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Autofac;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// All changes go through the private helpers, which keep the four item collections in step,
	/// then notify attached listeners.
	/// </summary>
	[Serializable]
	public class TimelineRegionBase : ITimelineRegion, ISerializable, IDeserializationCallback
	{
		protected Guid guid;
		protected double duration;

		// items in the region's timeline (i.e. these items will apply while this region is active)
		protected Dictionary<double, List<ITimelineItem>> itemsLookupByTime;
		protected Dictionary<Guid, ITimelineItem> itemLookupByGuid;
		/// <summary>
		/// The four collections hold the same items. itemTimeLookupByGuid records the time key of
		/// the bucket an item is filed under. It can differ from the item's TimeInSeconds when a
		/// caller has already changed that property on the stored object. Every removal and move
		/// finds the bucket through this lookup.
		/// </summary>
		protected Dictionary<Guid, double> itemTimeLookupByGuid;
		protected List<ITimelineItem> allItems;

		protected string name;


		/// <summary>
		/// Allocation used for a boundary slot when the region gives it no room of its own.
		/// </summary>
		public const double DEFAULT_ALLOCATED_TIME_IN_SECONDS = 60;



		protected TimelineRegionBase()
		{
			guid = Guid.NewGuid();
			// Default length in seconds for a new region.
			duration = 120;
			itemsLookupByTime = new Dictionary<double, List<ITimelineItem>>();
			itemLookupByGuid = new Dictionary<Guid, ITimelineItem>();
			itemTimeLookupByGuid = new Dictionary<Guid, double>();
			allItems = new List<ITimelineItem>();
		}

		protected TimelineRegionBase(TimelineRegionBase reference) : this()
		{
			CopySafelyAcrossAppDomains(reference, this);
		}

		protected void CopyDetailsFrom(string executorId, TimelineRegionBase otherTimeline)
		{
			// Caution: since we're dealing with reference types here, we may be modifying the exact same
			// underlying object. (Would cause bad memory corruption problems if this is called across actual threads, 
			// but is safe in simulator that uses a single thread.

			if (ReferenceEquals(this, otherTimeline))
			{
				return;
			}


			bool durationChanged = false;
			if (duration != otherTimeline.Duration)
			{
				duration = otherTimeline.duration;
				durationChanged = true;
			}

			// Cannot simply copy the event lists: since we're actually
			// modifying the same memory when the two objects are references
			// to the same real object, it would clear the new events out of
			// the list too!
			// Instead we must copy the new events from the other list
			// before clearing.

			List<ITimelineItem> addedItems;
			List<ITimelineItem> removedItems;
			List<ITimelineItem> modifiedItems;
			calculateTimelineChanges(this, otherTimeline, out addedItems, out removedItems, out modifiedItems);

			// More than one added, removed or modified item counts as a bulk change. The region is
			// then rebuilt from clones of otherTimeline's items with overlap checks off.
			if (addedItems.Count + removedItems.Count + modifiedItems.Count > 1)
			{
			    // Changed too many items to be worth calculating the incremental changes
                // Replace items entirely
			    itemsLookupByTime = new Dictionary<double, List<ITimelineItem>>();
			    itemLookupByGuid = new Dictionary<Guid, ITimelineItem>();
			    itemTimeLookupByGuid = new Dictionary<Guid, double>();
			    allItems = new List<ITimelineItem>();

                foreach (ITimelineItem timelineItem in otherTimeline.allItems)
		        {
                    addItem(executorId, timelineItem.Clone(), false, false, true);
		        }

			    // This branch returns before the DurationChanged event below. Listeners learn of a
			    // new duration here only through AllItemsReplaced.
			    fireChangeEvent(executorId, TimelineChangeType.AllItemsReplaced, null);
			    return;
			}
		    else
		    {
                // Changed only a few things - fire granular change events
                foreach (ITimelineItem item in removedItems)
		        {
                    // Removals run first, then additions, then modifications. Added items are
                    // cloned, so no object from otherTimeline is stored in this region.
                    removeItemInternal(item);
                    fireChangeEvent(executorId, TimelineChangeType.ItemRemoved, item);
		        }
                foreach (ITimelineItem item in addedItems)
		        {
                    addItem(executorId, item.Clone(), false, true, true);
		        }
                foreach (ITimelineItem item in modifiedItems)
		        {
                    // modifyItem copies state into this region's own item with the same id, so
                    // otherTimeline's object is only read.
                    modifyItem(executorId, item, true, false);
		        }
            }
            if (durationChanged)
            {
                fireChangeEvent(executorId, TimelineChangeType.DurationChanged, null);
            }
		}

        private void calculateTimelineChanges(TimelineRegionBase regionBefore, TimelineRegionBase regionAfter, out List<ITimelineItem> addedItems, out List<ITimelineItem> removedItems, out List<ITimelineItem> modifiedItems)
		{
			addedItems = new List<ITimelineItem>();
			removedItems = new List<ITimelineItem>();
			modifiedItems = new List<ITimelineItem>();

			if (regionBefore == null && regionAfter == null)
			{
				return;
			}

			if (regionBefore == null)
			{
				addedItems = regionAfter.GetAllItems().ToList();
				return;
			}

			if (regionAfter == null)
			{
				removedItems = regionBefore.GetAllItems().ToList();
				return;
			}

		    // Items are matched by UniqueItemId in both directions. An item counts as modified
		    // only when it exists in both regions and the two copies are not Equals.
		    removedItems.AddRange(regionBefore.GetAllItems().Where(item => !regionAfter.ContainsItem(item)));
			addedItems.AddRange(regionAfter.GetAllItems().Where(item => !regionBefore.ContainsItem(item)));

            IEnumerable<ITimelineItem> changedItems = regionAfter.GetAllItems().Where(item =>
		    {
		        ITimelineItem timelineItem = regionBefore.GetItemByGuid(item.UniqueItemId);
		        return timelineItem != null && !Equals(item, timelineItem);
		    });
		    modifiedItems.AddRange(changedItems);
		}

		#region Serialization
		/// <summary>
		/// Only guid, duration and allItems are read here. The lookups stay null until
		/// OnDeserialization, when the items in the object graph are fully restored.
		/// </summary>
		protected TimelineRegionBase( SerializationInfo original_info, StreamingContext context )
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(TimelineRegionBase));
			guid = (Guid)info.GetValue("TimelineRegionBase_guid", typeof(Guid), Guid.Empty);
			duration = info.GetDouble("TimelineRegionBase_duration");
			allItems = info.GetValue( "TimelineRegionBase_allItems", typeof( List<ITimelineItem> ) ) as List<ITimelineItem>;

			// should only happen if we loaded old (invalid) data - new records will always have valid GUIDS
			if (guid == Guid.Empty)
				guid = Guid.NewGuid();
		}
		public virtual void GetObjectData( SerializationInfo original_info, StreamingContext context )
		{
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(TimelineRegionBase));
			info.AddValue("TimelineRegionBase_guid", guid);
			info.AddValue("TimelineRegionBase_duration", duration);
			info.AddValue("TimelineRegionBase_allItems", allItems);
		}

		/// <summary>
		/// The three lookups are rebuilt from allItems. Each item is filed under its own
		/// TimeInSeconds, which also resets the recorded times.
		/// </summary>
		public virtual void OnDeserialization( object sender )
		{
			if ( allItems == null )
			{
				allItems = new List<ITimelineItem>();
			}

			itemsLookupByTime = new Dictionary<double, List<ITimelineItem>>();
			itemLookupByGuid = new Dictionary<Guid, ITimelineItem>();
			itemTimeLookupByGuid = new Dictionary<Guid, double>();

			createItemsAtTimeFromAllItems();
			createItemLookupByGuidFromAllItems();
			createItemTimeLookupByGuidFromAllItems();
		}

		private void createItemsAtTimeFromAllItems()
		{
			if (allItems != null)
			{
				foreach (ITimelineItem item in allItems)
				{
					getItemsListForTime(item.TimeInSeconds, true).Add(item);
				}
			}
		}

		private void createItemLookupByGuidFromAllItems()
		{
			itemLookupByGuid.Clear();
			if (allItems != null)
			{
				foreach (ITimelineItem item in allItems)
				{
					itemLookupByGuid[item.UniqueItemId] = item;
				}
			}
		}

		private void createItemTimeLookupByGuidFromAllItems()
		{
			itemTimeLookupByGuid.Clear();
			if (allItems != null)
			{
				foreach (ITimelineItem item in allItems)
				{
					itemTimeLookupByGuid[item.UniqueItemId] = item.TimeInSeconds;
				}
			}
		}

		#endregion

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;

			var other = obj as TimelineRegionBase;

			if (other == null)
				return false;

			if (duration != other.duration)
				return false;

			if (itemsLookupByTime.Count != other.itemsLookupByTime.Count)
				return false;

		    if (allItems.Count != other.allItems.Count)
		        return false;

		    // Items are compared pairwise by position, so the same items in a different order make
		    // the regions unequal.
		    for (int i = 0; i < allItems.Count; i++)
		    {
		        if (!allItems[i].Equals(other.allItems[i]))
		            return false;
		    }

            foreach (double key in itemsLookupByTime.Keys)
		    {
		        // other doesn't have an item at this location
		        if (!other.itemsLookupByTime.ContainsKey(key))
		            return false;

                // test if items at this time location are same
		        if (!itemsLookupByTime[key].SequenceEqual(other.itemsLookupByTime[key]))
		            return false;
		    }

			return true;
		}

		/// <summary>
		/// Changes the regions Guid and the Guids of all items within the region (and any other
		/// Guids referenced within those items - e.g. dependent injector events)
		/// </summary>
		public void ApplyGuidSubstitution(ILifetimeScope lifetimeScope, GuidSubstitutor guidSubstitutor)
		{
			guid = guidSubstitutor.GetSubstitution(guid);

			var timeLookupByNewGuid = new Dictionary<Guid, double>();
			foreach (var item in allItems)
			{
				double recordedTime = itemTimeLookupByGuid[item.UniqueItemId];
				item.ApplyGuidSubstitution(lifetimeScope, guidSubstitutor);

				// The track is read into a local, changed and assigned back. This is needed if
				// TrackReference is a value type. An empty TrackId is left untouched.
				TrackReference track = item.Track;
				if (track.TrackId != Guid.Empty)
				{
					track.TrackId = guidSubstitutor.GetSubstitution(track.TrackId);
					item.Track = track;
				}
				timeLookupByNewGuid[item.UniqueItemId] = recordedTime;
			}

			// Item ids may have changed above, so the id lookups are rebuilt, keeping the recorded
			// times. Entries under the old ids would no longer match.
			createItemLookupByGuidFromAllItems();
			itemTimeLookupByGuid = timeLookupByNewGuid;
		}

		/// <summary>
		/// Changes the contentIds of any events within timelines that need to be
		/// mapped to locally available contents (i.e. fewer than all available on the app server)
		/// </summary>
		public void ApplyContentIdSubstitution(ILifetimeScope lifetimeScope, ContentIdSubstitutor contentIdSubstitutor)
		{
			foreach (var item in allItems)
			{
				if (item is ScenarioEvent)
					((ScenarioEvent)item).ApplyContentIdSubstitution(lifetimeScope, contentIdSubstitutor);
			}
		}

		/// <summary>
		/// Changes the regions name and the region names referenced within any timeline items.
		/// </summary>
		public virtual void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName)
		{
			if (name == oldRegionName)
			{
				name = newRegionName;
			}

			foreach (var item in allItems)
			{
			    var scenarioEvent = item as ScenarioEvent;

			    if (scenarioEvent != null)
                    scenarioEvent.ApplyRegionNameSubstitution(oldRegionName, newRegionName);
			}
		}

		/// <summary>
		/// Changes the zone title referenced within any timeline items.
		/// </summary>
		public void ApplyZoneTitleSubstitution(ScenarioEventZone zoneType, string oldZoneTitle, string newZoneTitle)
		{
			foreach (var item in allItems)
			{
			    var scenarioEvent = item as ScenarioEvent;

			    if (scenarioEvent != null)
                    scenarioEvent.ApplyZoneTitleSubstitution(zoneType, oldZoneTitle, newZoneTitle);
			}
		}

		private event Action<string, TimelineChangeType, ITimelineItem> onTimelineChange;

		public virtual void AttachTimelineChangeTarget(ITimelineChangeTarget changeTarget)
		{
			onTimelineChange += changeTarget.HandleTimelineChanged;
		}

		public virtual void DetachTimelineChangeTarget(ITimelineChangeTarget changeTarget)
		{
			onTimelineChange -= changeTarget.HandleTimelineChanged;
		}

		public Guid Guid
		{
			get { return guid; }
		}

		public void SetGuid(Guid new_guid)
		{
			guid = new_guid;
		}

		public double Duration
		{
			get { return duration; }
		}

		/// <summary>
		/// Resizes the region.
		/// </summary>
		public void SetDuration(string executorId, double newDuration)
		{
			if (duration != newDuration)
			{
				duration = newDuration;
				fireChangeEvent(executorId, TimelineChangeType.DurationChanged, null);
			}
		}

		public ITimelineItem GetItemFromId(Guid itemId)
		{
			foreach (ITimelineItem item in allItems)
			{
				if (item.UniqueItemId == itemId)
					return item;
			}
			return null;
		}

		/// <summary>
		/// Used when a track has been renamed.
		/// </summary>
		public void RenameTrackOfAllItems(TrackReference fromTrack, TrackReference toTrack)
		{
			// Each pass checks against fromTrack, so an item seen in more than one collection is
			// renamed only once.
			foreach (ITimelineItem item in itemLookupByGuid.Values)
			{
				if (item.Track == fromTrack)
					item.Track = toTrack;
			}
			foreach (ITimelineItem item in allItems)
			{
				if (item.Track == fromTrack)
					item.Track = toTrack;
			}
			foreach (List<ITimelineItem> itemset in itemsLookupByTime.Values)
			{
				foreach (ITimelineItem item in itemset)
				{
					if (item.Track == fromTrack)
						item.Track = toTrack;
				}
			}
		}

		/// <summary>
		/// Returns items on the given track at the given time.
		/// </summary>
		public ITimelineItem[] GetItems(double secondsIntoRegion, TrackReference track)
		{
			List<ITimelineItem> items = getItemsListForTime(secondsIntoRegion, false);

			var results = new List<ITimelineItem>();
			if (items != null)
			{
				foreach (ITimelineItem item in items)
				{
					if (item.Track == track)
						results.Add(item);
				}
			}
			return results.ToArray();
		}

		/// <summary>
		/// Returns all items
		/// </summary>
		public ITimelineItem[] GetAllItems()
		{
			return allItems.ToArray();
		}

        public T[] GetItemsOfType<T>() where T : ITimelineItem
        {
            return allItems.Where(t => t is T).Cast<T>().ToArray();
        }

        public int ItemCount
        {
            get { return allItems.Count; }
        }

		/// <summary>
		/// Returns all items that are on one of the given tracks
		/// </summary>
		/// <param name="tracks"></param>
		/// <returns></returns>
		public ITimelineItem[] GetAllItemsOnTrack(params TrackReference[] tracks)
		{
			var results = new List<ITimelineItem>();
			foreach (ITimelineItem item in allItems)
			{
				foreach (TrackReference track in tracks)
				{
					if (item.Track == track)
					{
						results.Add(item);
						break;
					}
				}
			}
			return results.ToArray();
		}

		/// <summary>
		/// Returns whatever timeline item has the given guid.
		/// </summary>
		public ITimelineItem GetItemByGuid(Guid guid)
		{
			return getItemByGuid(guid);
		}

		protected ITimelineItem getItemByGuid(Guid guid)
		{
			if (itemLookupByGuid.ContainsKey(guid))
			{
				return itemLookupByGuid[guid];
			}

			return null;
		}

		/// <summary>
		/// Returns all items at the given time, or null if nothing available at that time.
		/// </summary>
		public ITimelineItem[] GetItemsAtTime(double secondsIntoRegion)
		{
			// This returns null for an empty time, while GetItems returns an empty array.
			List<ITimelineItem> items = getItemsListForTime(secondsIntoRegion, false);
			if (items == null)
				return null;
			return items.ToArray();
		}

		/// <summary>
		/// Returns a list of items in the time range, includes items at end times. 
        /// </summary>
		public ITimelineItem[] GetItemsInTimeRange(double timeFrom, double timeTo)
		{
            return allItems.Where(item => item.TimeInSeconds >= timeFrom && item.TimeInSeconds <= timeTo).ToArray();
		}

		public ITimelineItem[] GetItemsOnTrackInTimeRange(double timeFrom, double timeTo, TrackReference track)
		{
			return itemsLookupByTime.Keys
                .Where(item => item >= timeFrom && item <= timeTo)
                .Select(usedTime => getItemsListForTime(usedTime, false))
                .Where(items_at_time => items_at_time != null)
                .SelectMany(items_at_time => items_at_time, (items_at_time, item) => new { items_at_time, item })
                .Where(a => a.item.Track == track)
                .Select(a => a.item).ToArray();
		}

		public IEnumerable<ITimelineItem> GetItemsOverlappingTime(TrackReference track, TrackRowId row, double timeInSeconds, Guid timelineItemIdToExclude)
		{
		    return allItems.Where(i => i.UniqueItemId != timelineItemIdToExclude && i.Track == track && i.RowPlacement == row && i.DurationVisible && MathUtils.IsInRange(timeInSeconds, i.TimeInSeconds, i.TimeInSeconds + i.DurationInSeconds));
		}

		public ITimelineItem GetClosestItemBeforeTimeOnTrack(double timeBefore, TrackReference track)
		{
			ITimelineItem closestItemSoFar = null;
			double closestItemTimeSoFar = -1;

			foreach (double usedTime in itemsLookupByTime.Keys)
			{
				// Dictionary keys come in no particular order, so each time is tested against the
				// best found so far. timeBefore itself qualifies, and the starting value of -1
				// lets time 0 qualify too.
				if (usedTime > timeBefore || usedTime <= closestItemTimeSoFar)
					continue;
				
				List<ITimelineItem> items_at_time = getItemsListForTime(usedTime, false);
				if (items_at_time == null)
					continue;

				foreach (ITimelineItem item in items_at_time)
				{
					if (item.Track != track)
						continue;

					// When several items on the track share the best time, the last one in that
					// bucket wins.
					closestItemSoFar = item;
					closestItemTimeSoFar = usedTime;
				}
			}

			return closestItemSoFar;
		}

		/// <summary>
		/// Returns a list of times where there is something on the given track.
		/// </summary>
		public double[] GetOccupiedTimeSlots(double timeFrom, double timeTo, TrackReference track)
		{
			var results = new List<double>();
			// Both ends of the range are included. Results follow dictionary key order, so they
			// may not be sorted.
			foreach (double usedTime in itemsLookupByTime.Keys)
			{
				if (usedTime < timeFrom || usedTime > timeTo)
					continue;

				List<ITimelineItem> items_at_time = getItemsListForTime(usedTime, false);
				if (items_at_time == null)
					continue;

				foreach (ITimelineItem item in items_at_time)
				{
					if (item.Track != track)
						continue;

					results.Add(usedTime);
					break;
				}
			}
			return results.ToArray();
		}

		public double[] GetOccupiedTimeSlots()
		{
			return getOccupiedTimeSlots();
		}

		private double[] getOccupiedTimeSlots()
		{
			var occupiedTimes = new List<double>(itemsLookupByTime.Keys);
			var results = occupiedTimes.ToArray();
			Array.Sort(results);
			return results;
		}

		/// <summary>
		/// itemId must exist in the region, because item is dereferenced without a null check.
		/// </summary>
		public double GetTimeAllocatedToItem(Guid itemId, double timeToAllocateForLastItem)
		{
			ITimelineItem item = getItemByGuid(itemId);
			double[] occupiedTimeSlots = getOccupiedTimeSlots();
			int itemIndex = Array.IndexOf(occupiedTimeSlots, item.TimeInSeconds);
			return getTimeAllocatedToTimeSlot(itemIndex, timeToAllocateForLastItem, occupiedTimeSlots);
		}

		/// <summary>
		/// Returns the amount of time in seconds that there is before the next
		/// inject to use for the item.
		/// </summary>
		public double GetTimeAllocatedToTimeSlot(int timeSlotIndex, double timeToAllocateForLastItem)
		{
			return getTimeAllocatedToTimeSlot(timeSlotIndex, timeToAllocateForLastItem);
		}

		private double getTimeAllocatedToTimeSlot(int timeSlotIndex, double timeToAllocateForLastItem)
		{
			return getTimeAllocatedToTimeSlot(timeSlotIndex, timeToAllocateForLastItem, getOccupiedTimeSlots());
		}

		private double getTimeOfTimeSlot(int timeSlotIndex)
		{
			double[] occupiedTimeSlots = getOccupiedTimeSlots();
			if (occupiedTimeSlots == null)
			{
				return -1;
			}

			if (MathUtils.IsInRange(timeSlotIndex, 0, occupiedTimeSlots.Length - 1))
			{
				// the timeslot exists get the timeslots position.
				return occupiedTimeSlots[timeSlotIndex];
			}
			else
			{
				// the timeslot doesn't exist.
				return -1;
			}
		}

		/// <summary>
		/// timeSlotIndex must be -1 or a valid index into occupiedTimeSlots. Example: slots 10, 25,
		/// 40 with duration 70 give 15, 15 and 30. With duration at or below 40, the last slot gets
		/// DEFAULT_ALLOCATED_TIME_IN_SECONDS.
		/// </summary>
		private double getTimeAllocatedToTimeSlot(int timeSlotIndex, double timeToAllocateForLastItem, double[] occupiedTimeSlots)
		{
		    // time slot doesn't exist.
		    if (timeSlotIndex == -1)
		        return -1;

		    if (timeSlotIndex == occupiedTimeSlots.Length - 1)
		    {
		        // this is the last time
		        if (timeToAllocateForLastItem == -1)
		        {
		            // no time provided, use some default values

		            // if the region is longer than the events use the length of the region, any remainder
		            // is allocated to the last item.
		            double itemTime = occupiedTimeSlots[timeSlotIndex];
		            // A negative or zero result means the last item sits at or past the region's
		            // end. The default applies in that case.
		            double length = duration - itemTime;
		            if (length > 0)
		            {
		                return length;
		            }
		            else
		            {
		                // return a default value
		                return DEFAULT_ALLOCATED_TIME_IN_SECONDS;
		            }
		        }
		        else
		        {
		            return timeToAllocateForLastItem;
		        }
		    }

		    // this is not the last time, calculate from this timeSlot to next timeSlot.
		    double thisTimeSlot = occupiedTimeSlots[timeSlotIndex];
		    double nextTimeSlot = occupiedTimeSlots[timeSlotIndex + 1];
		    return nextTimeSlot - thisTimeSlot;
		}

		/// <summary>
		/// Returns the amount of time that the given item starts after the 
		/// previous item ends. Generally this represents how long a story
		/// spends on the current item before moving onto the next one.
		/// </summary>
		public double GetTimeAllocatedBeforeItem(Guid itemId, double timeToAllocateForFirstItem)
		{
			ITimelineItem item = getItemByGuid(itemId);
			double[] occupiedTimeSlots = getOccupiedTimeSlots();
			int itemIndex = Array.IndexOf(occupiedTimeSlots, item.TimeInSeconds);
			if (itemIndex == -1)
			{
				return -1;
			}

			// The first slot's allocation is its gap from time zero. Example: slots 10 and 25 give
			// 10 for the first and 15 for the second.
			if (itemIndex == 0)
			{
				if (timeToAllocateForFirstItem == -1)
				{
					double itemTime = occupiedTimeSlots[itemIndex];
					if (itemTime >= 0)
					{
						return itemTime;
					}
					else
					{
						// return a default value
						return DEFAULT_ALLOCATED_TIME_IN_SECONDS;
					}
				}
				else
				{
					return timeToAllocateForFirstItem;
				}
			}

			// this is not the first time, calculate from the previous timeSlot to this timeSlot.
			double thisTimeSlot = occupiedTimeSlots[itemIndex];
			double nextTimeSlot = occupiedTimeSlots[itemIndex - 1];
			return thisTimeSlot - nextTimeSlot;
		}

		/// <summary>
		/// Returns the index of the given item in a uniquely sorted list of times..
		/// </summary>
		public int GetItemTimeSlotIndex(Guid itemGuid)
		{
			return getItemTimeSlotIndex(itemGuid);
		}

		private int getItemTimeSlotIndex(Guid itemGuid)
		{
			ITimelineItem item = getItemByGuid(itemGuid);
			if (item == null)
			{
				return -1;
			}
			return Array.IndexOf(getOccupiedTimeSlots(), item.TimeInSeconds);
		}


		/// <summary>
		/// Returns true if at least one item at the given time
		/// </summary>
		public bool IsTimeSlotOccupied(double timeInSeconds)
		{
			return itemsLookupByTime.ContainsKey(timeInSeconds);
		}

		public double GetFirstFreeTimeSlotOnSameRow(TrackReference trackReference, TrackRowId rowPlacement, double searchStartTime,
            bool avoidExistingItemDurations, bool searchForward, Guid timelineItemToExclude)
		{
			double search_step = 1;

			double candidate_time = searchStartTime;

			bool found_free_time;

			do
			{
				found_free_time = true;
				List<ITimelineItem> overlapping_items = GetItemsOverlapping(trackReference, rowPlacement, candidate_time, avoidExistingItemDurations, timelineItemToExclude);

				if (overlapping_items.Any())
				{
					if (avoidExistingItemDurations)
					{
                        // With durations considered, the search jumps past the latest end among
                        // the overlapping items rather than stepping one second at a time.
                        candidate_time = overlapping_items.Max(i => i.TimeInSeconds + i.DurationInSeconds);
					}

					// The candidate is rounded up to the next whole second. If it is already
					// whole, it advances by one step. Example: an overlapped item ending at 14.5
					// gives 15, and one ending at 14 also gives 15.
					if (Math.Ceiling(candidate_time) > candidate_time)
					{
						candidate_time = Math.Ceiling(candidate_time);
					}
					else
					{
						candidate_time += search_step;
					}

					found_free_time = false;
				}

				if (candidate_time == 0 && !found_free_time)
				{
                    // bail out if we run over the max value
                    return -1;
				}

			} while (!found_free_time);

			return candidate_time;
		}

		public List<ITimelineItem> GetItemsOverlapping(TrackReference track, TrackRowId row, double time, bool includeExistingItemDurations)
		{
		    return allItems.Where(i => i.Track == track && i.RowPlacement == row && IsOverlappedBy(time, i, includeExistingItemDurations)).ToList();
		}
        public List<ITimelineItem> GetItemsOverlapping(TrackReference track, TrackRowId row, double time, bool includeExistingItemDurations, Guid timelineItemToExclude)
        {
            return allItems.Where(i => i.Track == track && i.RowPlacement == row && i.UniqueItemId != timelineItemToExclude && IsOverlappedBy(time, i, includeExistingItemDurations)).ToList();
        }

        private static bool IsOverlappedBy(double proposedTimeInSeconds, ITimelineItem existingItem, bool includeDuration)
	    {
	        if (includeDuration && existingItem.DurationVisible)
	            return MathUtils.IsInRange(proposedTimeInSeconds, existingItem.TimeInSeconds, existingItem.TimeInSeconds + existingItem.DurationInSeconds);
	        else
	            return proposedTimeInSeconds == existingItem.TimeInSeconds;
	    }

        public double GetTimeOfNextItemAfter(double searchTime, bool includeSearchTime)
        {
            return getTimeOfNextItemAfter(searchTime, includeSearchTime);
        }

		private double getTimeOfNextItemAfter(double searchTime, bool includeSearchTime)
		{
			// Keys are sorted here, which the sorted-slot index methods rely on. -1 means no later
			// item.
			var occupiedTimes = new List<double>(itemsLookupByTime.Keys);
			occupiedTimes.Sort();
			for (int i = 0; i < occupiedTimes.Count; i++)
			{
				if (occupiedTimes[i] > searchTime || (includeSearchTime && occupiedTimes[i] == searchTime))
				{
					List<ITimelineItem> itemsAtTime = getItemsListForTime(occupiedTimes[i], false);
					if (itemsAtTime != null && itemsAtTime.Count > 0)
					{
						return occupiedTimes[i];
					}
				}
			}
			return -1;
		}

		public ITimelineItem GetNextItem(ITimelineItem searchFromItem, bool includeSearchTime, Func<ITimelineItem, bool> matchFunction)
		{
		    double searchTime = searchFromItem.TimeInSeconds;

			var occupiedTimes = new List<double>(itemsLookupByTime.Keys);
			occupiedTimes.Sort();
			for (int i = 0; i < occupiedTimes.Count; i++)
			{
				if (occupiedTimes[i] > searchTime || (includeSearchTime && occupiedTimes[i] == searchTime))
				{
					List<ITimelineItem> itemsAtTime = getItemsListForTime(occupiedTimes[i], false);
					if (itemsAtTime != null && itemsAtTime.Count > 0)
					{
						foreach (ITimelineItem item in itemsAtTime)
						{
                            if (matchFunction(item))
							    return item;
						}
					}
				}
			}
			return null;
		}

		public double GetTimeOfPreviousItemBefore(double searchTime, bool includeSearchTime)
		{
			var occupiedTimes = new List<double>(itemsLookupByTime.Keys);
			occupiedTimes.Sort();
			for (int i = occupiedTimes.Count - 1; i >= 0; i--)
			{
				if (occupiedTimes[i] < searchTime || (includeSearchTime && occupiedTimes[i] == searchTime))
				{
					List<ITimelineItem> itemsAtTime = getItemsListForTime(occupiedTimes[i], false);
					if (itemsAtTime != null && itemsAtTime.Count > 0)
					{
						return occupiedTimes[i];
					}
				}
			}
			return -1;
		}

        /// <summary>
        /// Return the time of the LAST item on timeline.
        /// </summary>
        public double GetTimeOfLastItem(bool includeAutoGenItems)
        {
            // includeAutoGenItems is not consulted. The result is 0 for an empty region.
            var occupiedTimes = new double[itemsLookupByTime.Count];
            itemsLookupByTime.Keys.CopyTo(occupiedTimes, 0);
            Array.Sort(occupiedTimes);

            if (occupiedTimes.Length == 0)
                return 0;

            // Return the time of the LAST item on timeline.
            return occupiedTimes[occupiedTimes.Length - 1];
        }

		/// <summary>
		/// Returns true if this timeline contains this item.
		/// </summary>
		public bool ContainsItem(ITimelineItem item)
		{
			if (allItems != null)
			{
				foreach (ITimelineItem itemInTimeline in allItems)
				{
					if (item.UniqueItemId == itemInTimeline.UniqueItemId)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true if this timeline contains an item with this id.
		/// </summary>
		public bool ContainsItem(Guid itemId)
		{
			return itemLookupByGuid.ContainsKey(itemId);
		}


		public virtual void AddItem(string executorId, ITimelineItem item, bool expandRegionToFit)
		{
		    // Lookups are keyed by id, so an empty id is replaced before the item is filed.
		    if (item.UniqueItemId == Guid.Empty)
                item.UniqueItemId = Guid.NewGuid();

            addItem(executorId, item, expandRegionToFit, true, false);
		}

        protected void addItem(string executorId, ITimelineItem item, bool expandRegionToFit, bool fireChangeEvents, bool allowOverlaps)
        {
            // The duplicate check uses the items' Equals and is skipped when overlaps are allowed,
            // as in the bulk copy.
            if (!allowOverlaps && allItems.Contains(item))
            {
                throw new TimelineException("Item already exists in timeline - cannot add it");
            }

            // The bucket for the item's time is created before the collision check runs.
            List<ITimelineItem> itemsAtTime = getItemsListForTime(item.TimeInSeconds, true);

            string reasonForCollision;
            if (willCauseNoCollisions(item, item.Track, itemsAtTime, null, out reasonForCollision))
            {
                itemsAtTime.Add(item);
                allItems.Add(item);
                itemLookupByGuid[item.UniqueItemId] = item;
                itemTimeLookupByGuid[item.UniqueItemId] = item.TimeInSeconds;

                if (fireChangeEvents)
                    fireChangeEvent(executorId, TimelineChangeType.ItemAdded, item);

                if (expandRegionToFit)
                    expandDurationToFit(executorId, item.TimeInSeconds, fireChangeEvents);
            }
            else
            {
                throw new TimelineException("Adding this item would cause a conflict with another inject at that time");
            }
        }

        /// <summary>
        /// Inserts a new timeslot event at the provided index.
        /// </summary>
        /// <param name="executorId">String representing the client executing changes to this timeline.</param>
        /// <param name="item">The item to be added.</param>
        /// <param name="timeSlotIndex">The index to add the item. Index 0 represents the beginning of the timeline, items.Count represents the end of the timeline. Providing a value larger than index.Count will cause the item to be inserted at the last index. Therefore, passing in int.MaxValue will add the item to the end of the timeline.</param>
        /// <param name="timeSlotDuration">The duration of the timeslot to be allocated to the new item.</param>
        /// <param name="firstAvailableFallbackTime">The start time to be used if no other events exist.</param>
        public virtual void InsertItem(string executorId, ITimelineItem item, int timeSlotIndex, double timeSlotDuration, double firstAvailableFallbackTime)
		{
            // Playback does not support time zero, and a slot of length zero would leave the new
            // item sharing a time with the shifted ones.
            if(firstAvailableFallbackTime == 0)
                throw new ArgumentException("First available fallback time cannot be 0 as scenario playback doesn't support time zero. Use 1 instead.");
			if (timeSlotDuration == 0)
				throw new ArgumentException("Time slot duration cannot be 0 - the new timeslot must have a duration");

			if (item.UniqueItemId == Guid.Empty)
				item.UniqueItemId = Guid.NewGuid();

			double[] allTimeSlots = getOccupiedTimeSlots();
			// The index is clipped to [0, slot count], so any larger index, including
			// int.MaxValue, appends at the current end of the region.
			timeSlotIndex = MathUtils.ClipToRange(timeSlotIndex, 0, allTimeSlots.Length);

			double time;
			if (allTimeSlots.Length == 0)
			{
			    time = firstAvailableFallbackTime;
			}
			else if (timeSlotIndex < allTimeSlots.Length)
			{
				// insert before an existing timeslot
				time = allTimeSlots[timeSlotIndex];
			}
			else
			{
				// insert at the end
				time = duration;
			}

			item.TimeInSeconds = time;
		    // The duration grows by the slot's length before the shift, so items pushed past the
		    // old end still fall inside the region. Example: slots 10 and 20, inserting at index 1
		    // with duration 5. Items at 20 move to 25, the new item takes 20, and the duration
		    // rises by 5.
		    duration += timeSlotDuration;
		    // Every item at or after the chosen time is shifted, including those already at that
		    // time. This frees the exact time for the new item.
		    insertTime(executorId, time, timeSlotDuration, false);
		    addItem(executorId, item, false, true, false);
		}

	    private void expandDurationToFit(string executorId, double time, bool fireChangeEvents)
        {
            double newDuration = time + RecommendedSpaceAfterLastEvent;

            if (duration < newDuration)
            {
                duration = newDuration;

                if (fireChangeEvents)
                    fireChangeEvent(executorId, TimelineChangeType.DurationChanged, null);
            }
        }

		/// <summary>
		/// Clears the timeline and then adds the given items to it.
		/// If resizeRegionAroundEvents is true the region duration is changed to fit those items.
		/// Note: This only checks if the items do not overlap, there is no checking of the track
		/// the items are located on or if the injectors can sensibly overlap or not.
		/// </summary>
		public void SetTimelineItems(string executorId, ITimelineItem[] replacementItems, bool resizeRegionAroundEvents)
		{
		    setTimelineItems(executorId, replacementItems, resizeRegionAroundEvents, true);
		}

        /// <summary>
        /// Clears the timeline and then adds the given items to it.
        /// If resizeRegionAroundEvents is true the region duration is changed to fit those items.
        /// Note: This only checks if the items do not overlap, there is no checking of the track
        /// the items are located on or if the items can sensibly overlap or not.
        /// </summary>
        protected void setTimelineItems(string executorId, IList<ITimelineItem> replacementItems, bool resizeRegionAroundEvents, bool fireEvents)
        {
		    double previousDuration = duration;
            double maxTime = 0;

            allItems.Clear();
            itemsLookupByTime.Clear();
            itemLookupByGuid.Clear();
            itemTimeLookupByGuid.Clear();

            if (replacementItems != null)
            {
                foreach (ITimelineItem item in replacementItems)
                {
                    // Items are added with events suppressed. If one throws, the region keeps the
                    // items added so far and no event fires.
                    addItem(executorId, item, resizeRegionAroundEvents, false, false);

                    if (item.TimeInSeconds > maxTime)
                        maxTime = item.TimeInSeconds;
                }
            }

            if (resizeRegionAroundEvents)
            {
                // The duration is set exactly, so it can shrink as well as grow. Example: items at
                // 5 and 30 give 40.
                duration = maxTime + RecommendedSpaceAfterLastEvent;
            }


            if (fireEvents)
            {
                fireChangeEvent(executorId, TimelineChangeType.AllItemsReplaced, null);

                if (previousDuration != duration)
                {
                    fireChangeEvent(executorId, TimelineChangeType.DurationChanged, null);
                }
            }
        }

        /// <summary>
        /// Removes all items after a certian time and adds new injects to the ned of the timeline all new items positions are relative to the startTime.
        /// </summary>
        public void ReplaceTimelineItemsAfter(string executorId, double startTime, ITimelineItem[] replacementItems)
        {
            replaceTimelineItemsAfter(executorId, startTime, replacementItems);
        }

        protected void replaceTimelineItemsAfter(string executorId, double startTime, ITimelineItem[] replacementItems)
        {
            // Only items timed from startTime up to the current duration are removed. Items beyond
            // the region's end remain.
            removeAllItemsFrom(startTime);

            if (replacementItems != null)
            {
                foreach (ITimelineItem item in replacementItems)
                {
                    // Replacement times are given relative to startTime and are rewritten on the
                    // passed objects. Example: startTime 30 and item time 5 give 35.
                    item.TimeInSeconds = item.TimeInSeconds + startTime;
                    addItem(executorId, item, false, false, false);
                }
            }

            fireChangeEvent(executorId, TimelineChangeType.AllItemsReplaced, null);
        }

        public virtual void CombineItem(string executorId, ITimelineItem combineItem)
        {
            // base has no item combine functionality
            throw new Exception("Combining timeline items not allowed - how come CombineItem got called?!");
        }

        public virtual bool IsItemCombineAllowedAt(ITimelineItem upgradeItem, TrackReference proposedTrack, double proposedTime)
		{
		    // base has no item combine functionality
            return false;
		}

		/// <summary>
		/// Returns true if an item can be added to the timeline without causing a collission with the items 
		/// already in its timeline at the template of the item proposedTime.
		/// </summary>
		protected virtual bool willCauseNoCollisions(ITimelineItem item, TrackReference itemTrack, List<ITimelineItem> existingItemsAtTime, List<ITimelineItem> collisionImmuneItems, out string reasonForCollision)
		{
			// The base region allows every placement. Subclasses supply the collision rules used
			// by add, move and the legality checks.
			reasonForCollision = null;
			return true;
		}

		public virtual bool IsNewItemAllowedAt(ITimelineItem item, TrackReference proposedTrack, double proposedTime, out string reasonNotAllowed)
		{
			List<ITimelineItem> itemsAtTime = getItemsListForTime(proposedTime, false);
			return willCauseNoCollisions(item, proposedTrack, itemsAtTime, null, out reasonNotAllowed);
		}

		/// <summary>
		/// Returns true if the item can be moved to the proposed track and time without
		/// causing a collision. This also takes into account the allowed tracks array
		/// for item, so OnSetDestinationItem can be moved onto this track but not
		/// onto DistributionTrack for example.
		/// That check is done with reference to ScenarioEventZone and the item.Track.ZoneType.
		/// </summary>
		public virtual bool IsItemMoveLegal(ITimelineItem item, TrackReference proposedTrack, double proposedTime, out string reasonNotAllowed)
		{
            // The proposed track's zone type must be in InhabitableTracks when that array is set.
            // A null array allows any track.
            if (item.InhabitableTracks != null)
            {
                if (Array.IndexOf(item.InhabitableTracks, proposedTrack.ZoneType) < 0)
                {
                    reasonNotAllowed = SimTypesResources.MSG_ITEM_TYPE_NOT_ALLOWED_ON_TRACK;
                    return false;
                }
            }

			// HistoryItemDetails items can never be moved.
			if (item is HistoryItemDetails)
			{
				reasonNotAllowed = SimTypesResources.MSG_ITEM_MOVE_NOT_ALLOWED;
				return false;
			}

			List<ITimelineItem> itemsAtTime = getItemsListForTime(proposedTime, false);
			
			var itemsAtTimeExceptCurrentItem = new List<ITimelineItem>();
			if (itemsAtTime != null)
				itemsAtTimeExceptCurrentItem.AddRange(itemsAtTime);

			// A copy is used so the item can be left out of its own check without altering the
			// stored bucket.
			itemsAtTimeExceptCurrentItem.Remove(item);
			if (willCauseNoCollisions(item, proposedTrack, itemsAtTimeExceptCurrentItem, null, out reasonNotAllowed))
			{
				return true;
			}
			else
			{
				// the item would cause a conflict at the proposed track/time - disallow
				return false;
			}
		}


        protected virtual void removeAllItemsBetween(double fromTime, double toTime)
		{
			var itemsToRemove = new List<ITimelineItem>();
			foreach (ITimelineItem item in allItems)
			{
                if (item.TimeInSeconds >= fromTime && item.TimeInSeconds <= toTime)
				{
					itemsToRemove.Add(item);
				}
			}
			// Removal is deferred for the same reason as in RemoveItemsAutoGeneratedBy.
			foreach (ITimelineItem item in itemsToRemove)
			{
				removeItemInternal(item);
			}
		}

		protected virtual void removeAllItemsFrom(double fromTime)
		{
		    removeAllItemsBetween(fromTime, duration);
		}

		public virtual void ModifyItem(string executorId, ITimelineItem newValue, bool expandDurationToFit)
		{
			modifyItem(executorId, newValue, true, expandDurationToFit);
		}
		protected void modifyItem(string executorId, ITimelineItem newValue, bool fireChangeEvents, bool expandDurationToFit)
		{
			// The stored object is found by id, and newValue only supplies values to copy.
			ITimelineItem existingCopyOfItem = allItems.FirstOrDefault(test_item => test_item.UniqueItemId == newValue.UniqueItemId);

			if (existingCopyOfItem == null)
				throw new TimelineException("Item doesn't exists in timeline - cannot modify it");

			bool itemMoved = false;

			// The stored time is compared rather than existingCopyOfItem.TimeInSeconds because
			// newValue may be the very object held in the region. Its TimeInSeconds may then
			// already hold the new time.
			if (itemTimeLookupByGuid[existingCopyOfItem.UniqueItemId] != newValue.TimeInSeconds ||
				existingCopyOfItem.Track != newValue.Track)
			{
				// need to do the move
				moveItem(executorId, existingCopyOfItem.UniqueItemId, newValue.Track, newValue.TimeInSeconds, expandDurationToFit, false, null);
				itemMoved = true;
			}

			// State is copied only after the move, so the move runs against the item's old bucket
			// and the new time and track from newValue.
			bool contentsChanged = existingCopyOfItem.CopyStateFrom(newValue);

			if (fireChangeEvents)
			{
				if (itemMoved)
				{
					if (contentsChanged)
						fireChangeEvent(executorId, TimelineChangeType.ItemModified, newValue);
					else
						fireChangeEvent(executorId, TimelineChangeType.ItemMoved, newValue);
				}
				else
				{
					fireChangeEvent(executorId, TimelineChangeType.ItemContentsModified, newValue);
				}
			}
		}

		public virtual void ModifyItemContents(string executorId, ITimelineItem newValue)
		{
			ITimelineItem existingCopyOfItem = null;
			foreach (ITimelineItem trialExistingItem in allItems)
			{
				if (trialExistingItem.UniqueItemId == newValue.UniqueItemId)
				{
					existingCopyOfItem = trialExistingItem;
					break;
				}
			}

			if (existingCopyOfItem == null)
			{
				throw new TimelineException("Item doesn't exists in timeline - cannot modify it");
			}

			// Position is checked against the item's own properties, so moves must go through
			// ModifyItem.
			if (existingCopyOfItem.TimeInSeconds != newValue.TimeInSeconds ||
			    existingCopyOfItem.Track != newValue.Track)
			{
                throw new ArgumentException("Can't use this method to move items. Use ModifyItem instead");
			}

		    if (existingCopyOfItem.CopyStateFrom(newValue))
		    {
		        fireChangeEvent(executorId, TimelineChangeType.ItemContentsModified, newValue);
		    }
		}

		public virtual void RemoveItem(string executorId, ITimelineItem item)
		{
			removeItemInternal(item);
			fireChangeEvent(executorId, TimelineChangeType.ItemRemoved, item);
		}

		public virtual void RemoveAllItems(string executorId)
		{
			removeAllItems();
			fireChangeEvent(executorId, TimelineChangeType.AllItemsReplaced, null);
		}

		private void removeAllItems()
		{
			// Iterating backwards lets removeItemInternal shrink allItems during the loop without
			// skipping entries.
			for (int i = allItems.Count - 1; i >= 0; i--)
			{
				ITimelineItem itemToRemove = allItems[i];
				removeItemInternal(itemToRemove);
			}
		}

		private void removeItemInternal(ITimelineItem item)
		{
			ITimelineItem existingCopyOfItem = getItemByGuid(item.UniqueItemId);
			if (existingCopyOfItem == null) // broken!
			{
				Devel.DebuggerBreak();
				throw new TimelineException("Item doesn't exists in timeline - cannot delete it");
			}

			// The bucket is found through the recorded time, because the item's TimeInSeconds may
			// already have changed.
			double recordedTime = itemTimeLookupByGuid[item.UniqueItemId];
			List<ITimelineItem> itemsAtTime = getItemsListForTime(recordedTime, false);

			itemsAtTime.Remove(item);

			if (itemsAtTime.Count == 0)
			{
				itemsLookupByTime.Remove(recordedTime);
			}
			allItems.Remove(existingCopyOfItem);
			itemLookupByGuid.Remove(item.UniqueItemId);
			itemTimeLookupByGuid.Remove(item.UniqueItemId);
		}

		public virtual void RemoveItemsAutoGeneratedBy(string executorId, Guid autoGeneratorId)
		{
			var itemsToRemove = new List<ITimelineItem>();

			foreach (ITimelineItem item in allItems)
			{
				if (item.AutoGeneratedBy == autoGeneratorId)
					itemsToRemove.Add(item);
			}

			// Removal happens only after the scan, because removing from allItems while
			// enumerating it would throw.
			foreach (ITimelineItem item in itemsToRemove)
			{
				removeItemInternal(item);
				fireChangeEvent(executorId, TimelineChangeType.ItemRemoved, item);
			}
		}

		public virtual ITimelineItem[] GetAllItemsAutoGeneratedBy(Guid autoGeneratorId, TrackReference track)
		{
		    var itemList = new List<ITimelineItem>();

		    foreach (ITimelineItem item in allItems)
			{
                if (item.AutoGeneratedBy == autoGeneratorId && item.Track == track)
                    itemList.Add(item);
			}

		    var itemArray = new ITimelineItem[itemList.Count];
		    itemList.CopyTo(itemArray, 0);
                    
            return itemArray;
		}

		public void ModifyItemTime(string executorId, ITimelineItem item, double newTime, bool expandRegionToFit, bool ignoreCollisions)
		{
			ITimelineItem movedItem = moveItem(executorId, item.UniqueItemId, item.Track, newTime, expandRegionToFit, ignoreCollisions, null);
			fireChangeEvent(executorId, TimelineChangeType.ItemMoved, movedItem);
		}

		public void ModifyItemTrack(string executorId, ITimelineItem item, TrackReference track)
		{
            ITimelineItem movedItem = moveItem(executorId, item.UniqueItemId, track, item.TimeInSeconds, false, false, null);
			fireChangeEvent(executorId, TimelineChangeType.ItemMoved, movedItem);
		}

		public virtual void MoveItem(string executorId, ITimelineItem item, TrackReference track, double time, bool expandRegionToFit, bool ignoreCollisions, List<ITimelineItem> collisionImmuneItems)
		{
			ITimelineItem movedItem = moveItem(executorId, item.UniqueItemId, track, time, expandRegionToFit, ignoreCollisions, collisionImmuneItems);
			fireChangeEvent(executorId, TimelineChangeType.ItemMoved, movedItem);
		}

		/// <summary>
		/// Moves the item to the given time slot index (i.e 0 represents first place, 1 represents second, etc)
		/// Any intermediate items are shifted up or down one timeslot to accommodate this change.
		/// If other items are scheduled on this same exact time as the item to be moved, they are also moved to the new
		/// time slot index as well.
		/// </summary>
		public void ReorderItem(string executorId, Guid itemGuid, int insertBeforeTimeSlotIndex, bool moveAllItemsAtSameTimeSlot)
		{
			// With one item or none, there is nothing to reorder.
			if (allItems.Count <= 1)
				return;

			int itemToMoveIndex = getItemTimeSlotIndex(itemGuid);

			double[] allTimeSlotsSorted = getOccupiedTimeSlots();


            var items_and_durations = new List<Tuple<List<ITimelineItem>, double>>();
            for (int i = 0; i < allTimeSlotsSorted.Length; i++)
            {
                // Each slot's allocation is read before anything moves, so the total span stays
                // the same after reordering. Example: slots 10, 20, 50 with duration 80 give
                // allocations 10, 30 and 30, where the last is duration minus its time.
                items_and_durations.Add(new Tuple<List<ITimelineItem>, double>(itemsLookupByTime[allTimeSlotsSorted[i]], getTimeAllocatedToTimeSlot(i, -1)));
            }

			double firstTimeSlot = allTimeSlotsSorted[0];

			// Reorder the list
			if (itemToMoveIndex < insertBeforeTimeSlotIndex)
				insertBeforeTimeSlotIndex--; // We must take into account that we're deleting an index and adding one respectively

			// itemGuid must name an item in the region. For an unknown id the index is -1 and
			// RemoveAt throws. insertBeforeTimeSlotIndex must also fall within the list once the
			// slot is taken out.
			var itemToMoveTimeSlots = items_and_durations[itemToMoveIndex];
			items_and_durations.RemoveAt(itemToMoveIndex);
			items_and_durations.Insert(insertBeforeTimeSlotIndex, itemToMoveTimeSlots);

            // go through list now in its new sorted order and re-assign the times to each slot
			double time = firstTimeSlot;

			var itemsNeedingChange = new List<ITimelineItem>();
			var itemsNewTime = new Dictionary<ITimelineItem, double>();
		    // Times are handed out again from the first slot's time, adding each slot's allocation
		    // in the new order. Example: slots A=10, B=20, C=50 with allocations 10, 30, 30.
		    // Moving C before index 0 gives C=10, A=40, B=70.
		    foreach (var timeAndSlot in items_and_durations)
		    {
		        foreach (ITimelineItem item in timeAndSlot.Item1)
		        {
		            if (item.TimeInSeconds != time)
		            {
		                itemsNewTime[item] = time;
		                itemsNeedingChange.Add(item);
		            }
		        }

		        time += timeAndSlot.Item2;
		    }

            // Due to potential timeline collisions, we must start processing at the end of the list and work backwards; otherwise
            // due to the way addItem works, it will cause one to clobber the other until both are added in a sorted order. By going
            // backwards we ensure a clean collision free re-ordering. For example [1,2,3] => [A].[B].[A,C]. If we start at the beginning
            // then A clobbers B, then A again clobbers C, which leaves us with [2,3].[new A, C]. Going backwards, we get [C].[B].[+A] => [A].[B].[C]
		    for (int i = itemsNeedingChange.Count - 1; i >= 0; i--)
		    {
                ITimelineItem movingItem = itemsNeedingChange[i];
		        // Collisions are ignored and no event is fired here, because the times in between
		        // may briefly coincide. Listeners hear about the moves only after every item has
		        // reached its final time.
		        moveItem(null, movingItem.UniqueItemId, movingItem.Track, itemsNewTime[movingItem], false, true, null);
		    }

		    foreach (ITimelineItem changeEventForThisItem in itemsNeedingChange)
		    {
                // The item is looked up again by id so the event carries the object now stored in
                // the region.
                fireChangeEvent(executorId, TimelineChangeType.ItemMoved, getItemByGuid(changeEventForThisItem.UniqueItemId));
		    }
		}

		/// <summary>
		/// Changes the time slot duration for an item. This actually changes the items [current,next] time slot and 
		/// then adjusts ALL further items by a consequently appropriate amount.
		/// </summary>
		public virtual void ModifyItemTimeSlotDuration(string executorId, Guid itemIdAtTimeSlot, double newTimeSlotDuration)
		{
			// modify this item's time-slot-allocation and then shift all further items along by the amount inserted

			int index = getItemTimeSlotIndex(itemIdAtTimeSlot);

			if (index < 0)
				return;

			// For the last slot this is the remaining region time, not the gap to a next item.
			// Example: last item at 40 in a 70-second region gives 30.
			double oldTimeSlotAllocation = getTimeAllocatedToTimeSlot(index, -1); //  this allows the last item to use a bit of any extra time left after the last item before the end

			if (oldTimeSlotAllocation == newTimeSlotDuration)
				return;

			double deltaTime = newTimeSlotDuration - oldTimeSlotAllocation;

			ITimelineItem itemToModify = getItemByGuid(itemIdAtTimeSlot);
			double oldTimeOfNextItem = getTimeOfNextItemAfter(itemToModify.TimeInSeconds, false);

			// The region grows or shrinks by the same amount the slot changes. The end gap after
			// the last item therefore keeps its length.
			duration += deltaTime;
			fireChangeEvent(executorId, TimelineChangeType.DurationChanged, null);

			if (oldTimeOfNextItem != -1)
			{
				// Everything from the next item's old time onward shifts by deltaTime. When no
				// item follows, only the duration changes.
				insertTime(executorId, oldTimeOfNextItem, deltaTime, false);
			}
		}

		private ITimelineItem moveItem(string executorId, Guid itemToMoveId, TrackReference newTrack, double newTime, bool expandRegionToFit, bool ignoreCollisions, List<ITimelineItem> collisionImmuneItems)
		{
			// Negative times are rejected before anything changes.
			if (newTime < 0)
			{
				// disallow negative times
				throw new TimelineException("Item can not be moved before the timeline start");
			}

			ITimelineItem existingCopyOfItem = getItemByGuid(itemToMoveId);

			if (existingCopyOfItem == null)
			{
				throw new TimelineException("Item doesn't exists in timeline - cannot change its time");
			}

			// The old bucket is found from the recorded time, not the item's property, for the
			// same reason as in modifyItem.
			double itemToMoveOldTime = itemTimeLookupByGuid[existingCopyOfItem.UniqueItemId];
			bool isSameTime = itemToMoveOldTime == newTime;
			List<ITimelineItem> itemsAtOldTime = getItemsListForTime(itemToMoveOldTime, false);
			List<ITimelineItem> eventsAtNewTime = getItemsListForTime(newTime, true);

			if (isSameTime)
			{
				// When the time is unchanged, the old and new buckets are the same list. Taking
				// the item out first keeps it from colliding with itself and from being added
				// twice below.
				eventsAtNewTime.Remove(existingCopyOfItem);
			}

			string reasonForCollision;
			if (ignoreCollisions || willCauseNoCollisions(existingCopyOfItem, newTrack, eventsAtNewTime, collisionImmuneItems, out reasonForCollision))
			{
				{
					// The old bucket is dropped only when it empties on a real move. If the time
					// is unchanged it is the list the item goes back into.
					itemsAtOldTime.Remove(existingCopyOfItem);

					// if this is a move, we need to get rid of the time mapping on the old time slot
					if (itemsAtOldTime.Count == 0 && !isSameTime)
						itemsLookupByTime.Remove(itemToMoveOldTime);

					existingCopyOfItem.TimeInSeconds = newTime;
					existingCopyOfItem.Track = newTrack;
					
					eventsAtNewTime.Add(existingCopyOfItem);
					itemTimeLookupByGuid[existingCopyOfItem.UniqueItemId] = newTime;
					if (expandRegionToFit)
					{
						expandDurationToFit(executorId, existingCopyOfItem.TimeInSeconds, true);
					}

                    return existingCopyOfItem;
				}
			}
		    throw new TimelineException("Moving this item would cause a conflict with another item at that time");
		}

		public virtual void AdjustDurationToFitItems(string executorId)
		{
			adjustDurationToFitItems(executorId);
		}

		protected void adjustDurationToFitItems(string executorId)
		{
			// An empty region gets RecommendedSpaceAfterLastEvent as its whole duration.
			double newDuration = GetTimeOfLastEvent() + RecommendedSpaceAfterLastEvent;

			if (duration != newDuration)
			{
				duration = newDuration;
				fireChangeEvent(executorId, TimelineChangeType.DurationChanged, null);
			}
		}

		/// <summary>
		/// Returns the time of the last event time in the timeline
		/// </summary>
		public double GetTimeOfLastEvent()
		{
			double lastEventTime = 0;
			foreach (ITimelineItem item in allItems)
			{
				if (item.TimeInSeconds > lastEventTime)
				{
					lastEventTime = item.TimeInSeconds;
				}
			}
			return lastEventTime;
		}

		public virtual double RecommendedSpaceAfterLastEvent
		{
			get
			{
				return 10;
			}
		}

		/// <summary>
		/// Inserts a free gap into the timeline at the location provided, shuffling
		/// events already in the timeline along so they still occur after the gap.
		/// If expandRegionToFit is true, the duration of the region is extended to fit.
		/// </summary>
		public void InsertTime(string executorId, double insertLocationInSeconds, double secondsToInsert, bool expandRegionToFit)
		{
			insertTime(executorId, insertLocationInSeconds, secondsToInsert, expandRegionToFit);
		}

		private void insertTime(string executorId, double insertAtTime, double secondsToInsert, bool expandRegionToFit)
		{
            var itemsToMove = new List<ITimelineItem>();

			foreach (ITimelineItem item in allItems)
			{
				if (item.TimeInSeconds >= insertAtTime)
                {
                    itemsToMove.Add(item);
				}
			}

			foreach (ITimelineItem item in itemsToMove)
			{
				// Collisions are skipped because shifted items can land on times still held by
				// items not yet moved. Items are moved in allItems order, and one ItemMoved event
				// fires per item.
				ITimelineItem movedItem = moveItem(executorId, item.UniqueItemId, item.Track, item.TimeInSeconds + secondsToInsert, expandRegionToFit, true, itemsToMove);
				fireChangeEvent(executorId, TimelineChangeType.ItemMoved, movedItem);
			}
		}

		/// <summary>
		/// Name to show on the picklist to allow the user to select this region
		/// </summary>
		public virtual string Name
		{
			get { return name; }
			set { name = value; }
		}

		protected List<ITimelineItem> getItemsListForTime(double newTime, bool createIfNull)
		{
			// Time keys are exact doubles, so 10.0 and 10.0001 are separate buckets. A bucket is
			// created on demand only when createIfNull is set.
			if (!itemsLookupByTime.ContainsKey(newTime) & createIfNull)
			{
				itemsLookupByTime[newTime] = createItemsListForTime(newTime);
			}

            if (!itemsLookupByTime.ContainsKey(newTime))
            {
                return null;
            }

		    return itemsLookupByTime[newTime];
		}

		protected List<ITimelineItem> createItemsListForTime(double newTime)
		{
			if (itemsLookupByTime.ContainsKey(newTime) == false)
			{
				var result = new List<ITimelineItem>();
				itemsLookupByTime[newTime] = result;
				return result;
			}
			else
			{
				throw new TimelineException("Why are we creating an events list when it already exists?");
			}
		}

		protected void fireChangeEvent(string executorId, TimelineChangeType changeType, ITimelineItem changedItem)
		{
			if (onTimelineChange != null)
			{
				// Listeners run synchronously in attach order, on the thread making the change.
				onTimelineChange(executorId, changeType, changedItem);
			}
		}

        /// <summary>
        /// Safely copies the region including deep copies of all items it contains
        /// </summary>
        public static void CopySafelyAcrossAppDomains(TimelineRegionBase source, TimelineRegionBase destination)
        {  
            destination.SetGuid(source.Guid);
            // A null executor is passed, and listeners already attached to destination still
            // receive DurationChanged and ItemAdded.
            destination.SetDuration(null, source.Duration);

            // clone and add all items
            foreach (var time_and_item in source.GetAllItems())
            {
                // Items are cloned and added alongside whatever destination already holds, and a
                // duplicate makes AddItem throw.
                destination.AddItem(null, time_and_item.Clone(), false);
            }
        }
    }
}
