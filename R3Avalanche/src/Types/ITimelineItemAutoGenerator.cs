using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// An interface for a pluggable manager of timeline item behavior which represents the system-internal state of any
    /// of several SimScripts. A given AutoGen can be identified by a relatively rare and persistent UUID.
    /// 
    /// Defaults in value to make Timeline smart. Any item that needs to declare this does this already.
    /// </summary>
    public interface ITimelineItemAutoGenerator
    {
        /// <summary>
        /// Enables a generated item to be tracked by (avatar) ID when it moves, rather than having
        /// to be hyper aware of how to look up the location of its parent at any given time.
        /// </summary>
        Guid GeneratorId { get; }

        /// <summary>
        /// Whether or not the track placement of the item should be saved to the scenario. False in most cases;
        /// typical behavior of items generated during normal operation as exercise items.
        /// </summary>
        bool SupportsAutoGenMoving { get; }

        /// <summary>
        /// Ask whether a new item position would be acceptable for a parent object.
        /// </summary>
        bool IsAutoGenMoveAllowed(TrackReference track, double time);

        /// <summary>
        /// During editing of the enclosing item's placement, ask the parent object
        /// where the item actually is. (Uses a history log with current time filter)
        /// </summary>
        TrackReference CurrentAutoGenTrack { get; }
        
        /// <summary>
        /// During editing of the enclosing item's placement, ask the parent object
        /// when the item actually is. (Uses a history log with current time filter)
        /// </summary>
        double CurrentAutoGenTimeInSeconds { get; }

        /// <summary>
        /// Human-readable name
        /// </summary>
        string GetGeneratorFriendlyName(IUserDetailsSource userDetailsLookup);

        /// <summary>
        /// Returns void, so it cannot report a refused move. IsAutoGenMoveAllowed takes the same
        /// track and time and is the way to check first. The executorId plays the same role as in
        /// the ITimelineController operations.
        /// </summary>
        void HandleUserRequestsAutoGenItemMove(string executorId, TrackReference track, double time);
    }
}
