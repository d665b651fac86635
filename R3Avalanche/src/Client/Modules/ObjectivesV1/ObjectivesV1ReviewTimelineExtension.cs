/*
 * Keeps a display timeline in step with the strengths, improvements and lessons held by an
 * ObjectivesV1ReviewController, and turns timeline edits on those items back into add, delete and
 * change request messages. Start does a full rebuild, diffing view models against the timeline by
 * UniqueItemId, and then subscribes to the default MVVM Light messenger; Dispose drops both
 * subscriptions. Item-change messages are applied one at a time on a chain of thread-pool tasks,
 * while a GUI refresh message runs a full rebuild on the caller's thread. Both paths take the same
 * timeline lock, so they never touch DisplayTimeline at the same time.
 */
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Framework;
using R3.Avalanche.Types;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
public class ObjectivesV1ReviewTimelineExtension : IAssessmentScreenTimelineExtension, ITimelineExtension, IDisposable
{
	public IScenarioContext ScenarioContext { get; set; }

	public IScenarioDesignerContext ScenarioDesignerContext { get; set; }

	public ISessionReviewContext SessionReviewContext { get; set; }

	public IDisplayNameLookup DisplayNameLookup { get; set; }

	public ObjectivesV1ReviewTimelineExtension(ObjectivesV1ReviewController controller)
	{
		_controller = controller;
	}

	/// <summary>
	/// Same string as ExtensionId; passed as the executor on every DisplayTimeline add, modify and
	/// remove this class makes.
	/// </summary>
	private static string EXECUTOR_ID = typeof(ObjectivesV1ReviewTimelineExtension).Name;

	public string ExtensionId
	{
		get { return typeof(ObjectivesV1ReviewTimelineExtension).Name; }
	}

	public DisplayTimeline DisplayTimeline { get; set; }

	public void Start()
	{
        // Rebuilds before registering for messages, so no update from this instance's handlers can
        // run alongside the first rebuild; DisplayTimeline must already be set, since the rebuild
        // reads from it.
        rebuildViewModelTimelineFromCustomData();        
        GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<EditableItemsChangedMessage>(this, handleItemChanged);
        GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<RefreshGUIRequiredMessage>(this, refreshFromDocument);
	}

    public void Dispose()
    {
        // Unregistering stops new messages, but timeline updates already queued on
        // _pendingTimelineUpdate still run.
        GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<EditableItemsChangedMessage>(this, handleItemChanged);
        GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<RefreshGUIRequiredMessage>(this, refreshFromDocument);
    }

	public bool SupportsItemType(R3.Avalanche.Types.ITimelineItem item)
	{
	    return item is AssessmentStrengthV1TimelineItemViewModel || item is AssessmentImprovementV1TimelineItemViewModel;
	}

	public void HandleTimelineRequests(string executorId, TimelineRequestArgs args, List<ITimelineItem> handledItems)
	{
		// Requests from any other executor id are ignored and leave handledItems untouched.
		if (executorId != "Timeline Editor")
			return;

	    if (args.Items == null) return;

	    var supportedItems = args.Items.OfType<AssessmentStrengthV1TimelineItemViewModel>().ToList();
	    var supportedImprovementItems = args.Items.OfType<AssessmentImprovementV1TimelineItemViewModel>().ToList();
	    // Lesson view models are handled here as well as strengths and improvements.
	    var supportedLessonItems = args.Items.OfType<AssessmentLessonV1TimelineItemViewModel>().ToList();

	    // Every matched item gets the new time and login before the switch, whatever the request
	    // type, so even a delete request carries updated values. NewTime is in seconds: 90 becomes
	    // an ObservationTime of 00:01:30. AppliesToLogin takes the track's ZoneTitle only on a
	    // Login zone track and is cleared to null on any other track.
	    foreach (var item in supportedItems)
	    {
            item.Strength.ObservationTime = TimeSpan.FromSeconds(args.NewTime);
	        item.Strength.AppliesToLogin = args.NewTrack.ZoneType == UserAssignedZoneTypes.Login ? args.NewTrack.ZoneTitle : null;
	    }

        foreach (var item in supportedImprovementItems)
        {
            item.Improvement.ObservationTime = TimeSpan.FromSeconds(args.NewTime);
            item.Improvement.AppliesToLogin = args.NewTrack.ZoneType == UserAssignedZoneTypes.Login ? args.NewTrack.ZoneTitle : null;
        }

        foreach (var item in supportedLessonItems)
        {
            item.Lesson.ObservationTime = TimeSpan.FromSeconds(args.NewTime);
            item.Lesson.AppliesToLogin = args.NewTrack.ZoneType == UserAssignedZoneTypes.Login ? args.NewTrack.ZoneTitle : null;
        }

        // Each listed request type sends one message per matched item, carrying the underlying
        // model rather than the view model; unlisted types send nothing.
        switch (args.RequestType)
	    {
            case TimelineRequestType.AddNewItem:
                foreach (var item in supportedItems)
                {
		            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new EditableItemsAddRequest(this, item.Strength));
	            }
                foreach (var item in supportedImprovementItems)
                {
		            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new EditableItemsAddRequest(this, item.Improvement));
	            }
                foreach (var item in supportedLessonItems)
                {
		            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new EditableItemsAddRequest(this, item.Lesson));
	            }
	            break;
            case TimelineRequestType.DeleteItems:
                foreach (var item in supportedItems)
                {
		            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new EditableItemsDeleteRequest(this, item.Strength));
	            }
                foreach (var item in supportedImprovementItems)
                {
		            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new EditableItemsDeleteRequest(this, item.Improvement));
	            }
                foreach (var item in supportedLessonItems)
                {
		            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new EditableItemsDeleteRequest(this, item.Lesson));
	            }
	            break;
            case TimelineRequestType.MoveItem:
            case TimelineRequestType.ReorderItem:
            case TimelineRequestType.ModifyItemTimeSlotDuration:
            case TimelineRequestType.SlideItems:
            case TimelineRequestType.ModifyDuration:
            case TimelineRequestType.ModifyItems:
                foreach (var item in supportedItems)
                {
		            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new EditableItemsChangeRequest(this, item.Strength));
	            }
                foreach (var item in supportedImprovementItems)
                {
		            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new EditableItemsChangeRequest(this, item.Improvement));
	            }
                foreach (var item in supportedLessonItems)
                {
		            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new EditableItemsChangeRequest(this, item.Lesson));
	            }
	            break;
            default:
                break;
        }

        // Matched items are reported as handled for every request type, including types that sent
        // no message.
        handledItems.AddRange(supportedItems);
        handledItems.AddRange(supportedImprovementItems);
        handledItems.AddRange(supportedLessonItems);
	}

	private void rebuildViewModelTimelineFromCustomData()
	{
		var strengths = _controller.GetStrengths();
        var improvements = _controller.GetImprovements();
        var lessons = _controller.GetLessons();

        // Desired view models are built fresh from the controller on each rebuild and are compared
        // with the timeline only by UniqueItemId.
        var desiredItems = strengths.Select( strength => new AssessmentStrengthV1TimelineItemViewModel(strength))
            .Cast<TimelineItemViewModelBase>()
            .Union(improvements.Select( improvement => new AssessmentImprovementV1TimelineItemViewModel(improvement)))
            .Union(lessons.Select(lesson => new AssessmentLessonV1TimelineItemViewModel(lesson)))
            .ToList();

		var timelineItems = DisplayTimeline.GetAllItems();

		// These three queries are lazy and run inside the loops below. Example: the timeline holds
		// A and B and the controller holds B and C, so A is removed, B is modified and C is added.
		var shouldRemove = timelineItems
			.Cast<TimelineItemViewModelBase>()
			.Where(viewModel => desiredItems.All(desired => desired.UniqueItemId != viewModel.UniqueItemId));

		var shouldModify = desiredItems
			.Where(viewModel => timelineItems.Any(existing => existing.UniqueItemId == viewModel.UniqueItemId));

		var shouldAdd = desiredItems
			.Where(viewModel => timelineItems.All(existing => existing.UniqueItemId != viewModel.UniqueItemId));

		foreach (var viewModel in shouldRemove)
		{
			DisplayTimeline.RemoveItem(EXECUTOR_ID, viewModel);
		}

		foreach (var viewModel in shouldModify)
		{
			// The existing item is cloned, updated from the fresh view model and passed back
			// through ModifyItem rather than changed in place; generateEvents false suppresses
			// timeline events for these changes.
			var itemToModify = DisplayTimeline.GetItemByGuid(viewModel.UniqueItemId).Clone();
			itemToModify.CopyStateFrom(viewModel);
			DisplayTimeline.ModifyItem(EXECUTOR_ID, itemToModify, generateEvents: false);
		}

        foreach (var viewModel in shouldAdd)
		{
            // The new view model object itself is inserted, again without events.
            DisplayTimeline.AddItem(EXECUTOR_ID, viewModel, generateEvents: false);
		}
	}

	private void updateViewModelTimelineFromChangedCustomData(IGuiEditableItem changedItem)
	{
        TimelineItemViewModelBase updatedViewModel = null;
        var newStrength = changedItem as AssessmentStrengthV1;
        var newImprovement = changedItem as AssessmentImprovementV1;
        var newLesson = changedItem as AssessmentLessonV1;

        // A view model is built only when the controller still knows the item's Guid. A changed
        // item the controller no longer holds leaves updatedViewModel null, and the task below
        // treats that as a removal.
        if ((newStrength != null) 
            && (_controller.GetStrength(newStrength.Guid) != null))
        {
            updatedViewModel = new AssessmentStrengthV1TimelineItemViewModel(newStrength);
        }
        else if ((newImprovement != null) 
            && (_controller.GetImprovement(newImprovement.Guid) != null))
        {
            updatedViewModel = new AssessmentImprovementV1TimelineItemViewModel(newImprovement);
        }
        else if ((newLesson != null)
            && (_controller.GetLesson(newLesson.Guid) != null))
        {
            updatedViewModel = new AssessmentLessonV1TimelineItemViewModel(newLesson);
        }

		// The view model is built on the calling thread, and the timeline is updated on a
		// thread-pool task. Tasks run one at a time, in the order they were started.
		lock (_queueLock)
		{
		// The lock makes reading and replacing the chain atomic across threads. ContinueWith with
		// no options runs once the previous task completes, faulted or not, so one failed update
		// does not stop later ones; the caller returns before the update is applied.
		_pendingTimelineUpdate = _pendingTimelineUpdate.ContinueWith(_ =>
		{
			// Shares _timelineLock with refreshFromDocument, so a queued update never interleaves
			// with a full rebuild.
			lock (_timelineLock)
			{
			if (updatedViewModel != null)
			{   
				var timelineItem = DisplayTimeline.GetItemByGuid(updatedViewModel.UniqueItemId)?.Clone();

                // If the item is not on the timeline yet, the view model is added instead, so a
                // change message can also introduce an item.
                if (timelineItem != null)
				{
                    timelineItem.CopyStateFrom(updatedViewModel);

                    DisplayTimeline.ModifyItem(EXECUTOR_ID, timelineItem, generateEvents: false);
                }
                else
				{
					DisplayTimeline.AddItem(EXECUTOR_ID, updatedViewModel, generateEvents: false);
				}
			}
			else
			{
				// Only ManagedObservationItem instances can be removed this way; any other
				// unmatched item is ignored.
				var managedItem = changedItem as ManagedObservationItem;
				if (managedItem != null)
				{
					var existingItem = DisplayTimeline.GetItemByGuid(managedItem.Guid);

					if (existingItem != null)
					{
						DisplayTimeline.RemoveItem(EXECUTOR_ID, existingItem);
					}
				}
			}
			}
		}, TaskScheduler.Default);
		}
	}

	private void handleItemChanged(EditableItemsChangedMessage itemChangedEvent)
	{
		// Each item queues its own task, so a message with several items is applied in item order.
		foreach (var item in itemChangedEvent.Items)
		{
			updateViewModelTimelineFromChangedCustomData(item);
		}
	}

	private void refreshFromDocument(RefreshGUIRequiredMessage args)
	{
		// The rebuild runs synchronously on the messenger's calling thread, not on the update
		// chain, so tasks queued earlier may run before or after it.
		lock (_timelineLock)
		{
			rebuildViewModelTimelineFromCustomData();
		}
	}

	private readonly ObjectivesV1ReviewController _controller;

	private readonly object _queueLock = new object();

	private readonly object _timelineLock = new object();

	/// <summary>
	/// Starts as an already completed task so the first ContinueWith runs at once; it is replaced
	/// only while _queueLock is held.
	/// </summary>
	private Task _pendingTimelineUpdate = Task.FromResult(true);
}
}
