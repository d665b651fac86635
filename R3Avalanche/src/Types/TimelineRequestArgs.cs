/*
 * Describes a request to change the timeline, passed as event arguments. Each static Create method
 * sets RequestType through the constructor and fills only the fields that kind of request uses,
 * leaving the rest at their defaults. Items is the single backing store, and Item is a one-item
 * view over it. Handlers set IsHandled. GetContinuedRequest makes a copy limited to the items not
 * yet handled, so a later handler can take the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public class TimelineRequestArgs : EventArgs
    {
        public TimelineRequestArgs(TimelineRequestType requestType)
        {
            RequestType = requestType;
        }

        /// <summary>
        /// Copy constructor: ObjectUtils.DefaultCopyStateFrom fills this instance from other.
        /// GetContinuedRequest relies on it before replacing Items.
        /// </summary>
        public TimelineRequestArgs(TimelineRequestArgs other)
        {
            ObjectUtils.DefaultCopyStateFrom(this, other);
        }

        public TimelineRequestType RequestType { get; set; }
        public bool IsHandled { get; set; }

        public ITimelineRegion[] TargetRegions { get; set; }
        public ITimelineRegion TargetRegion { get; set; }
        /// <summary>
        /// Returns null when Items is null or empty, and the single element when there is exactly
        /// one. It throws when there are two or more, so code handling multi-item requests must
        /// read Items instead. The setter always stores a one-element array, so assigning null
        /// gives {null} rather than a null Items.
        /// </summary>
        public ITimelineItem Item
        {
            get
            {
                if (items == null || items.Length == 0)
                {
                    return null;
                }
                if (items.Length == 1)
                {
                    return items[0];
                }
                throw new Exception("Requesting a single item, but multiple items are selected");
            }
            set
            {
                items = new ITimelineItem[] { value };
            }
        }
        private ITimelineItem[] items;
        public ITimelineItem[] Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }
        /// <summary>
        /// Of the factories, only CreateAutoGenItemMoveRequest sets this; every other request
        /// leaves it at Guid.Empty.
        /// </summary>
        public Guid AutoGeneratorToReceiveMoveRequest { get; set; }
        public ITimelineItemTemplate ItemTemplate { get; set; }


        /// <summary>
        /// NewTime, NewDuration, NewIndexInTargetRegion and TimeDelta stay zero when a factory does
        /// not set them, so an unset value looks the same as a real zero.
        /// </summary>
        public double NewTime { get; set; }
        public double NewDuration { get; set; }
        public int NewIndexInTargetRegion { get; set; }
        public bool IsAlternateBehaviourRequested { get; set; }
        public TrackReference NewTrack { get; set; }
        public double TimeDelta { get; set; }


        public static TimelineRequestArgs CreateAddRequest(ITimelineRegion targetRegion, TrackReference track, double time, ITimelineItem itemToAdd)
        {
            return new TimelineRequestArgs(TimelineRequestType.AddNewItem)
            {
                TargetRegion = targetRegion,
                NewTime = time,
                NewTrack = track,
                Item = itemToAdd
            };
        }

        /// <summary>
        /// An insert names a time slot by index and duration rather than by time, so NewTime stays
        /// zero.
        /// </summary>
        public static TimelineRequestArgs CreateInsertNewItemRequest(ITimelineRegion targetRegion, TrackReference track, int timeSlotIndex, double duration, ITimelineItem itemToAdd)
        {
            return new TimelineRequestArgs(TimelineRequestType.InsertNewItem)
            {
                TargetRegion = targetRegion,
                Item = itemToAdd,
                NewIndexInTargetRegion = timeSlotIndex,
                NewDuration = duration,
                NewTrack = track,
            };
        }

        public static TimelineRequestArgs CreateCombineRequest(ITimelineRegion targetRegion, ITimelineItem itemToCombine, TrackReference track, double time)
        {
            return new TimelineRequestArgs(TimelineRequestType.CombineItem)
            {
                TargetRegion = targetRegion,
                NewTime = time,
                NewTrack = track,
                Item = itemToCombine
            };
        }

        /// <summary>
        /// A delete names no region; only Items identifies what to remove.
        /// </summary>
        public static TimelineRequestArgs CreateDeleteRequest(ITimelineItem[] itemsToDelete)
        {
            return new TimelineRequestArgs(TimelineRequestType.DeleteItems)
            {
                TargetRegion = null,
                Items = itemsToDelete
            };
        }

        public static TimelineRequestArgs CreateMoveRequest(ITimelineRegion targetRegion, ITimelineItem item, TrackReference newTrack, double newTime)
        {
            return new TimelineRequestArgs(TimelineRequestType.MoveItem)
            {
                TargetRegion = targetRegion,
                Item = item,
                NewTrack = newTrack,
                NewTime = newTime,
            };
        }

        /// <summary>
        /// This is the only factory that sets IsAlternateBehaviourRequested.
        /// </summary>
        public static TimelineRequestArgs CreateReorderRequest(ITimelineRegion targetRegion, ITimelineItem item, int newIndexInTargetRegion, bool isAlternateBehaviourRequested)
        {
            return new TimelineRequestArgs(TimelineRequestType.ReorderItem)
            {
                TargetRegion = targetRegion,
                Item = item,
                NewIndexInTargetRegion = newIndexInTargetRegion,
                IsAlternateBehaviourRequested = isAlternateBehaviourRequested,
            };
        }

        public static TimelineRequestArgs CreateModifyItemTimeSlotDurationRequest(ITimelineRegion targetRegion, ITimelineItem itemAtTimeSlot, double newTimeSlotDuration)
        {
            return new TimelineRequestArgs(TimelineRequestType.ModifyItemTimeSlotDuration)
            {
                TargetRegion = targetRegion,
                Item = itemAtTimeSlot,
                NewDuration = newTimeSlotDuration
            };
        }

        /// <summary>
        /// A slide carries a relative TimeDelta for a set of items and no absolute NewTime.
        /// </summary>
        public static TimelineRequestArgs CreateSlideRequest(ITimelineRegion targetRegion, ITimelineItem[] items, double timeDelta)
        {
            return new TimelineRequestArgs(TimelineRequestType.SlideItems)
            {
                TargetRegion = targetRegion,
                Items = items,
                TimeDelta = timeDelta,
            };
        }

        public static TimelineRequestArgs CreateModifyItemsRequest(ITimelineRegion targetRegion, ITimelineItem[] items)
        {
            return new TimelineRequestArgs(TimelineRequestType.ModifyItems)
            {
                TargetRegion = targetRegion,
                Items = items,
            };
        }

        /// <summary>
        /// This is the only factory that fills TargetRegions instead of TargetRegion. TargetRegion
        /// is left null and no items are attached.
        /// </summary>
        public static TimelineRequestArgs CreateModifyDurationRequest(ITimelineRegion[] targetRegions, double targetDuration)
        {
            return new TimelineRequestArgs(TimelineRequestType.ModifyDuration)
            {
                TargetRegions = targetRegions,
                NewDuration = targetDuration
            };
        }

        public static TimelineRequestArgs CreateAutoGenItemMoveRequest(Guid autoGeneratorToReceiveMoveRequest, ITimelineItem autoGeneratedItem, TrackReference newTrack, double newTime)
        {
            return new TimelineRequestArgs(TimelineRequestType.MoveAutoGenItem)
            {
                Item = autoGeneratedItem,
                AutoGeneratorToReceiveMoveRequest = autoGeneratorToReceiveMoveRequest,
                NewTrack = newTrack,
                NewTime = newTime,
                TimeDelta = newTime - autoGeneratedItem.TimeInSeconds
            };
        }

        public static TimelineRequestArgs CreateContextMenuRequest(ITimelineItem[] items)
        {
            return new TimelineRequestArgs(TimelineRequestType.ContextMenu)
            {
                Items = items
            };
        }

        public override string ToString()
        {
            return string.Format("RequestType: {0}", RequestType);
        }

		private TimelineRequestArgs()
		{
		}

        /// <summary>
        /// Returns null once IsHandled is true. A request with no items comes back as the same
        /// instance, not a copy. Otherwise the copy keeps only the items missing from
        /// itemsAlreadyHandled, and null is returned if none remain. With Items {A, B, C} and A
        /// handled, the copy holds {B, C}; with all three handled, the result is null. Except also
        /// removes duplicates and throws on a null itemsAlreadyHandled.
        /// </summary>
        public TimelineRequestArgs GetContinuedRequest(IEnumerable<ITimelineItem> itemsAlreadyHandled)
        {
            if (IsHandled)
            {
                return null;
            }
            if (items == null || items.Length==0)
            {
                return this;
            }
            var newHandler = new TimelineRequestArgs(this)
            {
                Items = items.Except(itemsAlreadyHandled).ToArray()
            };
            if (!newHandler.Items.Any())
            {
                return null;
            }
            return newHandler;
        }
    }
}
