/*
 * Holds the shared state and events for WPF editors of a single timeline item: the item, the
 * current region, an auto-generator lookup and the scenario. Subclasses call the protected fire
 * methods to ask the host to show a screen, show a storyboard or create one, or to refresh the
 * tab's branding. Each event has a default no-op when nothing is subscribed.
 */
using R3.Avalanche.SimControls;
using R3.Avalanche.Types;
using System.Drawing;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client.Editor
{
    public class TimelineItemEditorBaseWpf : ScenarioElementItemEditorBaseWpf, ITimelineItemEditor
    {
        protected ITimelineItem myItem;
        protected ITimelineItemAutoGeneratorLookup autoGeneratorLookup;
        protected ITimelineRegion currentRegion;
        /// <summary>
        /// This is a hard cast, so it throws if scenarioContext holds something other than a
        /// Scenario.
        /// </summary>
        protected Scenario scenario { get { return (Scenario)scenarioContext; } }

        public event ScreenRequestHandler OnScreenRequest;
        public event System.Action<string> OnShowStoryboardRequest;
        public event System.EventHandler<StringEventArgs> OnNewStoryboardRequest;

        public ITimelineRegion CurrentRegion { get { return currentRegion; } set { currentRegion = value; } }
        public ITimelineItemAutoGeneratorLookup AutoGeneratorLookup { get { return autoGeneratorLookup; } set { autoGeneratorLookup = value; } }

        public virtual ITimelineItem Item { get { return myItem; } set { myItem = value; } }

        public virtual string TabCaption { get { return "Selected Item Details"; } }
        public virtual System.Drawing.Image TabIcon { get { return R3.Avalanche.Properties.Resources.Info; } }

        public event System.EventHandler OnTabBrandingChanged;

        protected void fireScreenRequest(ScreenRequest request)
        {
            if (OnScreenRequest != null) OnScreenRequest(this, request);
        }
        protected void fireShowStoryboardRequest(string regionName)
        {
            if (OnShowStoryboardRequest != null)
            {
                OnShowStoryboardRequest(regionName);
            }
        }
        /// <summary>
        /// Handlers answer by setting Text on the shared args, and the caller gets that text; when
        /// several handlers are subscribed, the last one to write wins, and the result is null when
        /// nobody is subscribed or nobody sets it.
        /// </summary>
        protected string fireNewStoryboardRequest()
        {
            if (OnNewStoryboardRequest != null)
            {
                StringEventArgs args = new StringEventArgs(null);
                OnNewStoryboardRequest(this, args);
                return args.Text;
            }
            return null;
        }

#region theme support

        protected void fireTabBrandingChanged()
        {
            // Listeners receive null rather than EventArgs.Empty as the event argument.
            if (OnTabBrandingChanged != null) OnTabBrandingChanged(this, null);
        }

#endregion
    }
}
