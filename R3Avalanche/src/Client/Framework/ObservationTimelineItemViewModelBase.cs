/*
 * Base for timeline view models that wrap one observation item and pass timeline edits through to
 * it. The item's Guid is the timeline id and its ObservationTime gives the timeline position.
 * AppliesToLogin selects the track: a person's track when it is set, the global track when it is
 * null. Every such item sits in the comments row.
 */
using System;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Types;
using Autofac;

namespace R3.Avalanche.Client.Framework
{
	public abstract class ObservationTimelineItemViewModelBase<T> : TimelineItemViewModelBase, IEditableTimelineItemDuringReview, IGuiEditableItemTimelineItemWrapper
		where T : class, IGuiEditableItem, IHasGuid, IManagedObservationItem
	{
		private T _itemBeingWrapped;

		public ObservationTimelineItemViewModelBase(T itemBeingWrapped)
		{
			_itemBeingWrapped = itemBeingWrapped;
		}

		public T ItemBeingWrapped
		{
			get { return _itemBeingWrapped; }
			set { _itemBeingWrapped = value; }
		}

		public IGuiEditableItem EditableItemBeingWrapped { get { return _itemBeingWrapped; } }

		public override Guid UniqueItemId
		{
			get { return _itemBeingWrapped.Guid; }
			// The id always comes from the wrapped item, so assigning it throws
			// NotSupportedException.
			set { throw new NotSupportedException(); }
		}

		public override object GetKeyForDisplay()
		{
			// The concrete runtime type is the display key, so items of one observation kind share
			// a key.
			return this.GetType();
		}

		public override double TimeInSeconds
		{
			get { return _itemBeingWrapped.ObservationTime.TotalSeconds; }
			// Seconds map to ObservationTime. For example, 90 becomes 00:01:30.
			set { _itemBeingWrapped.ObservationTime = TimeSpan.FromSeconds(value); }
		}

		public override TrackReference Track
		{
			get
			{
				return _itemBeingWrapped.AppliesToLogin == null
					? TrackReference.GLOBAL_TRACK
					: new TrackReference(ScenarioEventZone.Person,
										 _itemBeingWrapped.AppliesToLogin);
			}
			// Moving the item to any track other than a person's track clears AppliesToLogin,
			// which puts it on the global track.
			set { _itemBeingWrapped.AppliesToLogin = value.ZoneType == ScenarioEventZone.Person ? value.ZoneTitle : null; }
		}

		public override TrackRowId RowPlacement
		{
			get { return TrackRowId.CommentsRow; }
		}
	}
}
