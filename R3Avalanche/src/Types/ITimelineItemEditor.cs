using R3.Avalanche.Client;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	public interface ITimelineItemEditor : IScenarioElementGuiEditor, ITabContents
	{
        /// <summary>
        /// Provide an injection point for the client to give the parent timeline to the item.
        /// This object may use this to look up other objects such as scripts "around" itself...
        /// </summary>
	    ITimelineRegion CurrentRegion { get; set; }

        ITimelineItemAutoGeneratorLookup AutoGeneratorLookup { get; set; }

        /// <summary>
        /// The item under edit; CurrentRegion gives the timeline around it.
        /// </summary>
        ITimelineItem Item { get; set; }

        /// <summary>
        /// Show a play control window, or, give them a story designer for this object,
        /// depending on the type that the object is declared under.
        /// </summary>
		event ScreenRequestHandler OnScreenRequest;

        event System.Action<string> OnShowStoryboardRequest;
        
        event System.EventHandler<StringEventArgs> OnNewStoryboardRequest;
	}
}
