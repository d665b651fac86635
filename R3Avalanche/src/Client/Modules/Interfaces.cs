/*
 * Declares extension points for the assessment and design screens and for report data. Screen
 * extensions receive context objects through setters, are started with Start, decide whether an
 * external item may be dropped at a proposed time and track, and then handle the drop. Report
 * extensions return timeline entries built from a data provider and custom JSON data.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using R3.Avalanche.Reporting;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Modules
{
    public interface IAssessmentScreenControllerExtension
    {
        IScenarioContext ScenarioContext { set; }

        ISessionReviewContext SessionReviewContext { set; }

        IDisplayNameLookup DisplayNameLookup { get; set; }

        void Start();

        bool IsItemManagedByExtension(IGuiEditableItem item);

        /// <summary>
        /// Here reasonNotAllowed is ref, but it is out on IsItemDropAllowedOnTimeline, so callers
        /// must assign it before this call.
        /// </summary>
        bool IsExternalItemDropAllowedOnTimeline(ExternalTimelineItemReference externalItemReference, double proposedTime, TrackReference proposedTrack, ref string reasonNotAllowed);

        void HandleExternalItemDroppedOnTimeline(ExternalTimelineItemReference externalItemReference, double proposedTime, TrackReference proposedTrack);

        /// <summary>
        /// The out parameter must be assigned by every implementation before it returns, whatever
        /// the result.
        /// </summary>
        bool IsItemDropAllowedOnTimeline(IGuiEditableItem item, double proposedTime, TrackReference proposedTrack, out string reasonNotAllowed);
    }

    public interface IDesignScreenControllerExtension
    {
        IScenarioContext ScenarioContext { set; }

        IScenarioDesignerContext ScenarioDesignerContext { set; }

        IDisplayNameLookup DisplayNameLookup { get; set; }

        void Start();

        ScenarioDetails ScenarioDetails { get; }

        /// <summary>
        /// Unlike the assessment screen version, this check returns only a bool and gives no reason
        /// text.
        /// </summary>
        bool IsExternalItemDropAllowedOnTimeline(ExternalTimelineItemReference externalItemReference, double proposedTime, TrackReference proposedTrack);

        void HandleExternalItemDroppedOnTimeline(ExternalTimelineItemReference externalItemReference, double proposedTime, TrackReference proposedTrack);
    }

    public interface IReportDataProviderExtension
    {
        List<ExtensionReportEntry> GetReportTimelineEntries(IReportDataProvider reportData, JObject customData);
    }
}
