namespace R3.Avalanche.Types
{
    /// <summary>
    /// Interface for enforcing policy on how to react to 
    /// dragging or dropping (or user-browing, hover tips, etc)
    /// on a Timeline or related GUI object.
    /// 
    /// If the Timeline has no ITimelineInteractionRules, it just
    /// lets the user do whatever (accept anything).
    /// </summary>
    public interface ITimelineInteractionRules
    {
        /// <summary>
        /// Return false if the item shall not be rearrangeable in the Timeline.
        /// 
        /// Implementors: Don't mutate state, even seriously brain-dead ones; it's only for exploration
        /// - and, it's multi-threaded maybe - don't cross that line.
        /// </summary>
        bool IsItemMoveable(ITimelineItem item);

        /// <summary>
        /// Permit or deny the movement of scenario items around in the timeline.
        /// </summary>
        /// <param name="item">The item that the user is dragging, to move</param>
        /// <param name="proposedTrack">The track that the user is requesting the item be moved to (if same track, this is its unchanged track)</param>
        /// <param name="proposedTime">The time that the user is requesting the item be moved to  (and may be inaccurately 0.0 due to a quirk in the viewport).</param>
        bool IsItemMoveAllowed(ITimelineItem item, TrackReference proposedTrack, double proposedTime);

        /// <summary>
        /// Can the items be deleted provisus previous options (optionally provide a reason)
        /// </summary>
        bool CanDeleteItem(ITimelineItem[] items, ref string reasonWhyNot);

        /// <summary>
        /// Permit or deny the copy of cloned scenario items around in the timeline GUI.
        /// </summary>
        /// <param name="proposedTime">The time that the user is requesting the item to be added.</param>
        /// <param name="proposedTrack">The track that the user is requesting the item to be added to.</param>
        /// <param name="item">The item to be added.</param> 
        /// <param name="reasonNotAllowed">The parameter to fill up with the reason not allowed.</param>
        /// <param name="showReasonOnDrop">Whether or not to show the reason not allowed.</param>
        bool IsNewItemAllowed(double proposedTime, TrackReference proposedTrack, ITimelineItem item, ref string reasonNotAllowed, ref bool showReasonOnDrop);


        /// <summary>
        /// Whatever the parent object is, it might be a Sim or it might not be, may
        /// not have any say about how stuff gets positioned in the viewport, etc!
        /// Override for control here.
        /// </summary>
        bool AutoScrollViewportToShowSelection { get; }

        /// <summary>
        /// Whether a timeline item is currently relevant to the user, based on aspects including
        /// the current scenario role of the user.
        /// </summary>
        bool ShouldItemBeVisible(ITimelineItem item);

        /// <summary>
        /// For models that support it, tell an exercise timeline object that is marked up in .StartupTime, .Duration
        /// that it should or should not support selection of in/out ranges, or endpoints in/out only.
        /// </summary>
        TimelineTimeSelectionMode GetSupportedTimeSelectionMode();

        /// <summary>
        /// Implementations that look into high-end policy concerns will invoke this as selection activates. Set them to follow the user around to
        /// where they want it shifted.
        /// 
        /// If you stay with the default implementation, select only the day that the user wants to select.
        /// </summary>
        /// <param name="desiredStartTime">From the user</param>
        void HandleTimeRangeSelectionStarted(double desiredStartTime);

        /// <summary>
        /// Implementations that look into high-end policy concerns will invoke this as selection is guided. Set them to follow the user around to where
        /// the user wants them to be.
        /// 
        /// If you stay with the default implementation, select only the day that the user wants to select.
        /// </summary>
        /// <param name="startTime">From the GUI</param>
        /// <param name="latestEndTime">From the user</param>
        void HandleTimeRangeSelectionProgress(double startTime, double latestEndTime);

        /// <summary>
        /// Implementations that look into high-end policy concerns will invoke this as selection ends. Set them to follow the user around to where
        /// the user wants them to be.
        /// 
        /// If you stay with the default implementation, select only the day that the user wants to select.
        /// </summary>
        /// <param name="startTime">From the GUI</param>
        /// <param name="desiredEndTime">From the user</param>
        void HandleTimeRangeSelectionEnded(double startTime, double desiredEndTime);

        /// <summary>
        /// When the user is dragging a new location for the time that is marked as the 'current' time (optional)
        /// you can tweak the newCurrentTime here if you want to use this feature as an active editor element.
        /// </summary>
        /// <param name="newCurrentTime">From the user</param>
        void HandleCurrentTimeSelectionChanging(double newCurrentTime);

        /// <summary>
        /// Consider the effect of precision snapping upon a conduct that the user is currently taking in the timeline.
        /// The Timeline will invoke this method if you hand it over to have the highest likelihood of figuring out WHAT 
        /// I just said here, because it is not idempotent (it probably allways, and may possibly soon only return results
        /// that are consistent with their children, that the user may possibly be concerned about their edits occurring to.
        /// 
        /// Examples: The user is trying to put something at a particular location, so you should wave something about
        /// where the things they are using this edit with have significance or would be implausible due to legacy data,
        /// calendar dates, and other users.
        /// 
        /// If you return DragUtil.NO_TIME_SELECTED as your result to this function, the program will act as though you never
        /// want a snap to exist, and your rule call will register as false.
        /// 
        /// This method is no longer parameterized to know which usage will come back to use you, because that is considered to be 
        /// a liberty taken upon system design by whoever turned on snapping in the first place.
        /// </summary>
        /// <param name="dragInfo">All the settings related to the drag operation that the user is currently involved with.
        /// This is very useful to you to hinder the paths that the user will take during the drag.</param>
        /// <returns>A model time between that - which goes to both a new endpoint of the item - and the current mouse position, to direct the about-to-be-movved
        /// item's current position. This is supposed to be a variation on the mouse position's time but does not have to be.</returns>
        double GetSnapTimeNearestToMouse(TimelineDragStatusInfo dragInfo);

        /// <summary>
        /// In complex models, the editor may contain more than one region, so for some purposes
        /// we need to know which region an item actually belongs in. This check is included in the interaction
        /// rules because it is enforced policy by default.
        /// 
        /// The default behaves identically to the timeline itself, which is only appropriate for 
        /// 1-region models. Please override this to perform a lookup exhausting all possibilities in your model.
        /// </summary>
        /// <param name="item">An item of any kind, even null</param>
        /// <returns>A reference capable of editing the item, or null if no editor can be found.</returns>
        ITimelineRegion GetTargetTimelineForItem(ITimelineItem item);

        /// <summary>
        /// Allow encapsulated responsibility for permitting a new item to be dropped on the track owned by this
        /// rules object.
        /// The item is picked up out of the external drag operation in progress by E.C.
        /// </summary>
        bool IsExternalItemDropAllowedOnTimeline(ExternalTimelineItemReference externalItemReference, double proposedTime, TrackReference proposedTrack, ref string reasonNotAllowed);

        ///<summary>
        ///Allow encapsulated responsibility for removing an item from an external timeline, if you must, and always
        ///allowing one final opportunity for anyone who should know about it to gain insight into the actual,
        ///absolute truth about what the user's editing experience was like, so that you will have the most information
        ///to address any non-execution as a result of it.
        /// </summary>
        void HandleExternalItemDroppedOnTimeline(ExternalTimelineItemReference externalItemReference, double proposedTime, TrackReference proposedTrack);
    }
}
