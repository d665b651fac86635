
namespace R3.Avalanche.Types
{
    /// <summary>
    /// Allows item templates to manage creation of items.
    /// </summary>
    public interface ITimelineItemTemplate
    {
        /// <summary>
        /// Ask this template whether it's an acceptable thing to place into this zone,
        /// and if it is not, return an error message of what is not acceptable, or null
        /// if OK.
        /// </summary>
        bool AllowAddToZone(ScenarioEventZone zone, out string reasonNotAllowed);

        /// <summary>
        /// When the item is created, where should it be dropped??
        /// </summary>
	    ScenarioEventZone RecommendedZone { get; }
	    
        /// <summary>
        /// A unicode character symbol for a cute nickname for the item, e.g., "scripted event'
        /// </summary>
        string IconNickname { get; }

        /// <summary>
        /// Allow a template to at keep track of where it was prior to entering the DragDrop system,
        /// in case it should be returned off of the last known time and track reference.
        /// </summary>
        string TargetTimelineName { get; }

        /// <summary>
        /// Takes no zone, track or time, so placement is left to the caller. AllowAddToZone and
        /// RecommendedZone are available to decide where the item goes.
        /// </summary>
        ITimelineItem CreateTimelineItemFromTemplate();
    }
}
