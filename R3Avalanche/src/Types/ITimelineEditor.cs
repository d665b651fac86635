using System;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Timeline;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// This is the larger interface for a generalized timeline editing/viewing object.
	/// Provide a user interface for directing, scripting and visually inspecting a timed object.
	/// </summary>
	/// <remarks>It is currently limited to the TimelineEditorControl.</remarks>
	public interface ITimelineEditor
	{
		#region --- General ---

		/// <summary>
		/// These lookups are injected through setters rather than passed to a constructor, so they
		/// must be set before the editor uses them.
		/// </summary>
		IRoleLookup RoleLookup { get; set; }

		IUserDetailsSource UserDetailsSource { get; set; }

		/// <summary>
		/// Contains the current list of places in the exercise event.
		/// </summary>
		ILocationList LocationsInvolved { get; set; }

		/// <summary>
		/// Contains the current list of players in the exercise event.
		/// </summary>
		IRoleList RolesInvolved { get; set; }

		/// <summary>
		/// Contains the current list of avatars in the exercise event.
		/// </summary>
		IParticipantList PeopleInvolved { get; set; }

		TimelineEditorMode Mode { get; set; }
		ScenarioType ScenarioType { get; set; }

        /// <summary>
        /// Find the timeline instance by an identifier for a timeline registered with this editor.
        /// </summary>
        ITimelineRegion GetTimeline(string timelineName);

        /// <summary>
        /// Register a tertiary external timeline to appear in the item target dropdowns
        /// when research for a timeline of this name runs closest.
        /// Timelines kept in this manner are said to be 'known' to the timeline, even if they are of other
        /// scripting-model scopes. This is much unlike timelines whose arenas are known by the world librarian,
        /// and which are implicitly part of the ScenarioDetails structure for all facilitators, because in this case
        /// the timeline system considers the assocation loosely, more lax than normal avalanche timeline association
        /// protocols.
        /// </summary>
        void RegisterKnownTimeline(string timelineName, ITimelineRegion timeline);

        /// <summary>
        /// Remove a known timeline from the registry, so that its item don't show up in the target drop-down
        /// menu anymore, the editor behaves as though the timeline is entirely empty.
        /// </summary>
        void UnregisterKnownTimeline(string timelineName);

	    ReservedRegionsModel ReservedRegionsModel { get; set; }

		#endregion --- General ---

		#region --- Visuals ---

		ITimelineSkin Skin { get; set; }

		/// <summary>
		/// Zoom works in units drawn from ZoomUnits, with ZoomLevel as a double.
		/// </summary>
		TimelineZoomUnit[] ZoomUnits { get; set; }
		double ZoomLevel { get; set; }
		/// <summary>
		/// Three separate playline values are exposed: a hold position, a current position and a
		/// desired position.
		/// </summary>
		double PlaylineHoldPosition { get; set; }
		double PlaylinePosition { get; set; }
		double PlaylineDesiredPosition { get; set; }

		/// <summary>
		/// Default parameter values are compiled into each call site. Callers going through this
		/// interface get 1.0 whatever default the implementation declares, and changing it here
		/// only affects callers once they are recompiled.
		/// </summary>
		void ScrollToTime(double timeInSeconds, double zoomLevelHint = 1.0);
		void ScrollToShowItem(Guid itemId, double zoomLevelHint = 1.0);
		void ScrollToShowAll();

		/// <summary>
		/// Callers can choose whether the zoom change is animated.
		/// </summary>
		void ZoomIn(bool animate);
		void ZoomOut(bool animate);

		void RequestDurationEdit();

		#endregion --- Visuals ---

		#region --- Hilite and Selection Management ---

		/// <summary>
		/// Both selection arrays are settable, so code can replace the whole selection in one
		/// assignment.
		/// </summary>
		ITimelineItem[] SelectedTimelineItems { get; set; }
		TrackReference[] SelectedTracks { get; set; }

		/// <summary>
		/// Time and track hilites each have their own set and clear calls.
		/// </summary>
		void SetTimeHilite(double time);
		void SetTrackHilite(TrackReference track);
		void ClearTimeHilite();
		void ClearTrackHilite();

		/// <summary>
		/// Mouse events through TimelineViewport can update this property.
		/// </summary>
		Guid ItemUnderMouseCursorId { get; }



		/// <summary>
		/// A shortcut for testing whether any items are selected, without reading the
		/// SelectedTimelineItems array.
		/// </summary>
		bool HasItemsSelected { get; }

		#endregion --- Hilite and Selection Management ---

		#region --- Track Enumeration ---

		/// <summary>
		/// Return the list of tracks that importItem may be placed on,
		/// as a string[] array you can use to populate a ComboBox.
		/// </summary>
		TrackReference[] GetAvailableTracksForItem(ITimelineItem timelineItem);

		/// <summary>
		/// Find the nearest time on searchTrack where the row is empty.
		/// </summary>
		double GetNextAvailableFreeTimeSpotOnTrack(TrackReference searchTrack, TrackRowId searchRow, double searchAfterTime);

		#endregion

		#region --- Item Handling, Modification and Event Notification ---

		/// <summary>
		/// Ask the user to make an instructional or procedural authorship change
		/// that is implemented on a node such as this Timeline.
		/// </summary>
		event TimelineRequestHandler OnTimelineRequests;

		/// <summary>
		/// When the selection is changing, give the caller the chance to veto/alter the selection
		/// </summary>
		event EventHandler<SelectionChangingEventArgs> SelectionChanging;

		/// <summary>
		/// When the selection has been updated, let's notify interested parties.
		/// </summary>
		event EventHandler SelectionChanged;

		/// <summary>
		/// When zooming in and out, let's notify interested parties.
		/// </summary>
		event EventHandler OnViewportChanged;

		/// <summary>
		/// The timeline being in drag mode, or deleting, or, whatever,
		/// let's notify interested parties of a change about to occur on the timeline.
		/// </summary>
		event EventHandler OnItemChanging;

		/// <summary>
		/// When/if that happens, also let's provide and example of a notification that it actually happened.
		/// </summary>
		event EventHandler OnItemChanged;

		/// <summary>
		/// When/if anyone is using the 'mouse over item' property, also let's provide and example of a notification that it changed, causing it to be stateful.
		/// </summary>
		event EventHandler OnItemUnderMouseCursorChanged;

        #endregion --- Item Handling, Modification and Event Notification ---
    }
}
