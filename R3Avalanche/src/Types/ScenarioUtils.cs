/*
 * Static helpers for scenario data. They round the current local time to the minute, order
 * timeline items by seconds, and classify scenario, role and inject types. They map event types to
 * display text and icon ids, build storage locations from a scenario id and version, and gather
 * every content id a scenario refers to. GetAllUsedContentIds walks the script, the features and
 * each event in each region of the structure, merging ids into one Set. Genre text, short
 * descriptions and default frameworks throw ArgumentOutOfRangeException for unlisted values, while
 * the icon mapping falls back to the enum name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using R3.Avalanche.Extensibility;
using R3.Avalanche.Framework;
using R3.Avalanche.Licensing;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public static class ScenarioUtils
    {
        /// <summary>
        /// Current local time rounded to the nearest whole minute: 14:07:31 becomes 14:08 and
        /// 14:07:29 becomes 14:07. Only the time of day is rounded before being added back to the
        /// date, so 23:59:40 rounds to 24:00 and carries into the next day's midnight.
        /// </summary>
        public static DateTime NowAsScenarioTime
        {
            get
            {
                var dt = DateTime.Now;
                dt = dt.Date + RoundTimeToNearestMinute(dt.TimeOfDay);
                return DateTime.SpecifyKind(dt, DateTimeKind.Local);
            }
        }

        /// <summary>
        /// Math.Round rounds exact halves to even, so 1:30:30 (90.5 minutes) gives 90 minutes and
        /// 1:31:30 (91.5) gives 92; the result is already whole, so the int cast loses nothing.
        /// </summary>
        public static TimeSpan RoundTimeToNearestMinute(TimeSpan timeOfDay)
        {
            return TimeSpan.FromMinutes((int) Math.Round(timeOfDay.TotalMinutes));
        }

        /// <summary>
        /// This function satisfies the functional interface
        /// required as an API call.  Decided to 
        /// put it here out of convenience.
        /// </summary>
        /// <param name="i1">an object.</param>
        /// <param name="i2">comparing object</param>
        /// <returns>-1, 0 or 1</returns>
        public static int SortItemsByTime(ITimelineItem i1, ITimelineItem i2)
        {
            // Orders items ascending by TimeInSeconds; equal times compare as 0.
            return Comparer<double>.Default.Compare(i1.TimeInSeconds, i2.TimeInSeconds);
        }

        public static bool IsTabletopExercise(this ScenarioType scenarioType)
        {
            return scenarioType == ScenarioType.TabletopExercise;
        }

        public static bool IsFunctionalExercise(this ScenarioType scenarioType)
        {
            // Both guided and real-time variants count as functional exercises.
            return scenarioType == ScenarioType.GuidedFunctionalExercise || 
                   scenarioType == ScenarioType.RealTimeFunctionalExercise;
        }

        /// <summary>
        /// legacy api interface - use functionality in ScenarioDetails
        /// this does not belong in API anyway
        /// </summary>
        /// <param name="scenarioType"></param>
        /// <returns></returns>
        public static string GetScenarioGenreText(ScenarioType scenarioType)
        {
            // Both functional variants share one label; any other value throws.
            switch (scenarioType)
            {
                case ScenarioType.GuidedFunctionalExercise:
                    return "Functional Exercise";
                case ScenarioType.RealTimeFunctionalExercise:
                    return "Functional Exercise";
                case ScenarioType.TabletopExercise:
                    return "Tabletop Exercise";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gathers ids from four places: the scenario script, the features when present, and, when
        /// a structure is given, each ScenarioEvent in each region. For each event it reads the
        /// event contents, custom inject data, a non-empty ContentId and the event script. Items
        /// that are not ScenarioEvent are skipped. With a null structure only the script and
        /// feature ids are returned.
        /// </summary>
        public static string[] GetAllUsedContentIds(ILifetimeScope lifetimeScope, ScenarioDetails details, ScenarioStructure structure)
        {
            // Gets any ids used in the script setup, or the script of any region or item (structure)
            var contentIds = new Set<string>();
            // details and details.Script are dereferenced without a check, so both must be
            // non-null.
            contentIds.Include(details.Script.GetAllUsedContentIds());

            // get all used ids from the feature details; a scenario without features names none
            if (details.Features != null)
                contentIds.Include(details.Features.GetAllUsedContentIds().ToArray());

            if (structure != null)
            {
                // Go through all the regions ..
                foreach (var regionName in structure.GetScenarioRegionNames())
                {
                    //     .. and all the timetable items within the regions ..
                    foreach (var itemInRegion in structure.GetScenarioRegion(regionName).GetAllItems())
                    {
                        // ..and see if the item is an event, and then the
                        // id used needs to be checked.
                        var eventInRegion = itemInRegion as ScenarioEvent;
                        if (eventInRegion != null)
                        {
                            if (eventInRegion.EventContents != null)
                            {
                                contentIds.Include(eventInRegion.EventContents.GetAllUsedContentIds());
                            }
                            if (eventInRegion._customData != null)
                            {
                                // Custom data is read through the component registered in the
                                // Autofac scope under the event type's enum name (for example
                                // "Email"). ResolveKeyed throws if nothing is registered under
                                // that key, so every event type that carries custom data needs a
                                // registration.
                                var customInjectDataIds = lifetimeScope.ResolveKeyed<IScenarioInjectSupport>(eventInRegion.EventType.ToString()).GetCustomData(eventInRegion).GetAllUsedContentIds();
                                if (customInjectDataIds != null)
                                {
                                    contentIds.Include(customInjectDataIds);
                                }
                            }
                            if (!string.IsNullOrEmpty(eventInRegion.ContentId))
                            {
                                contentIds.Include(eventInRegion.ContentId);
                            }
                            contentIds.Include(eventInRegion.Script.GetAllUsedContentIds());
                        }
                    }
                }
            }
            return contentIds.ToArray();
        }

        public static string EventTypeToShortDescription(ScenarioEventType eventType)
        {
            // PlayVideo and PlayFlash both read as "Video"; any unlisted type throws, naming the
            // parameter.
            switch (eventType)
            {
                case ScenarioEventType.Timewarp:
                    return "Timewarp";
                case ScenarioEventType.Information:
                    return "Information";
                case ScenarioEventType.Welcome:
                    return "Welcome";
                case ScenarioEventType.Control:
                    return "Control";
                case ScenarioEventType.PlayAudio:
                    return "Audio";
                case ScenarioEventType.PlayVideo:
                    return "Video";
                case ScenarioEventType.PlayFlash:
                    return "Video";
                case ScenarioEventType.PhoneCall:
                    return "Phone Call";
                case ScenarioEventType.Email:
                    return "Email";
                case ScenarioEventType.Question:
                    return "Question";
                case ScenarioEventType.BranchPoint:
                    return "Branch";
                case ScenarioEventType.TextMessage:
                    return "Text Message";
                case ScenarioEventType.RadioInject:
                    return "Radio";
                case ScenarioEventType.Image:
                    return "Image";
                case ScenarioEventType.Discussion:
                    return "Discussion";
                case ScenarioEventType.Whiteboard:
                    return "Whiteboard";
                case ScenarioEventType.SocialMedia:
                    return "Social Media";
                default:
                    throw new ArgumentOutOfRangeException("eventType");
            }
        }

        /// <summary>
        /// Only a tabletop exercise's main timeline with at least one of the aim, objectives or
        /// scope inject options enabled gets a reserved duration, taken from
        /// TabletopIntroPeriodDuration. Every other case returns 0 and an empty reason.
        /// </summary>
        public static void GetReservedRegionInformation(ScenarioDetails scenarioDetails, string storyboardName, out double reservedDuration, out string reservedReason)
        {
            reservedDuration = 0;
            reservedReason = "";
            if (scenarioDetails.ScenarioType == ScenarioType.TabletopExercise && storyboardName == ScenarioStructure.MAIN_TIMELINE_NAME)
            {
                if (scenarioDetails.PlayerSettings.TabletopIncludeAimInjects || scenarioDetails.PlayerSettings.TabletopIncludeObjectivesInjects ||
                    scenarioDetails.PlayerSettings.TabletopIncludeScopeInjects)
                {
                    reservedDuration = scenarioDetails.PlayerSettings.TabletopIntroPeriodDuration;
                    var list = new List<string>();
                    if (scenarioDetails.PlayerSettings.TabletopIncludeAimInjects) list.Add("Aim");
                    if (scenarioDetails.PlayerSettings.TabletopIncludeObjectivesInjects) list.Add("Objectives");
                    if (scenarioDetails.PlayerSettings.TabletopIncludeScopeInjects) list.Add("Scope");
                    // The reason lists the enabled options in the fixed order Aim, Objectives,
                    // Scope after "Exercise ". The joining format comes from
                    // Utilities.StringArrayToCommaSeparatedString.
                    reservedReason = "Exercise " + Utilities.StringArrayToCommaSeparatedString(list.ToArray(), "Name", true);
                }
            }
        }

        public static bool IsInjectTypeSupportedByScenarioType(ScenarioEventType injectType, ScenarioType scenarioType)
        {
            // Tabletop exercises allow Discussion, Whiteboard and SocialMedia but not BranchPoint,
            // Control or Question. Welcome and PlayFlash appear in neither list, so they are never
            // supported.
            if (IsTabletopExercise(scenarioType))
            {
                return
                       injectType == ScenarioEventType.Discussion ||
                       injectType == ScenarioEventType.Whiteboard ||
                       injectType == ScenarioEventType.Email ||
                       injectType == ScenarioEventType.Image ||
                       injectType == ScenarioEventType.Information ||
                       injectType == ScenarioEventType.PhoneCall ||
                       injectType == ScenarioEventType.PlayAudio ||
                       injectType == ScenarioEventType.PlayVideo ||
                       injectType == ScenarioEventType.RadioInject ||
                       injectType == ScenarioEventType.TextMessage ||
                       injectType == ScenarioEventType.Timewarp ||
                       injectType == ScenarioEventType.SocialMedia;
            }
            // Every non-tabletop type uses this list, which includes BranchPoint, Control and
            // Question but not Discussion, Whiteboard or SocialMedia.
            return
                   injectType == ScenarioEventType.BranchPoint ||
                   injectType == ScenarioEventType.Control ||
                   injectType == ScenarioEventType.Email ||
                   injectType == ScenarioEventType.Image ||
                   injectType == ScenarioEventType.Information ||
                   injectType == ScenarioEventType.PhoneCall ||
                   injectType == ScenarioEventType.PlayAudio ||
                   injectType == ScenarioEventType.PlayVideo ||
                   injectType == ScenarioEventType.Email ||
                   injectType == ScenarioEventType.Question ||
                   injectType == ScenarioEventType.RadioInject ||
                   injectType == ScenarioEventType.TextMessage ||
                   injectType == ScenarioEventType.Timewarp;
        }

        /// <summary>
        /// Gets the key-value store location for the storyboard xml
        /// for a particular version of a given id.
        /// </summary>
        /// <param name="scenarioKey">version and id of the scenario</param>
        /// <returns>a file storage location object</returns>
        public static ContentFileStorageLocation GetStructureLocation(ScenarioKey scenarioKey)
        {
            // Structure and assessment locations share the same key and differ only in storage
            // category.
            var fileKey = getScenarioKeyId(scenarioKey);
            return new ContentFileStorageLocation(StorageContentCategory.ScenarioStructure, fileKey);
        }

        public static ContentFileStorageLocation GetAssessmentLocation(ScenarioKey scenarioKey)
        {
            var fileKey = getScenarioKeyId(scenarioKey);
            return new ContentFileStorageLocation(StorageContentCategory.ScenarioAssessmentGuide, fileKey);
        }

        /// <summary>
        /// ScenarioId 42 with VersionNumber 3 gives "id42_ver3", so each version of a scenario gets
        /// its own key.
        /// </summary>
        private static string getScenarioKeyId(ScenarioKey scenarioKey)
        {
            return string.Format("id{0}_ver{1}", scenarioKey.ScenarioId, scenarioKey.VersionNumber);
        }

        /// <summary>
        /// Unlike EventTypeToShortDescription, PlayFlash gets its own icon id, and unlisted types
        /// fall back to the enum name instead of throwing.
        /// </summary>
        public static string EventTypeToIconNickname(ScenarioEventType eventType)
        {
            switch (eventType)
            {
                case ScenarioEventType.Timewarp:
                    return TimelineIconIds.Timewarp;
                case ScenarioEventType.Information:
                    return TimelineIconIds.Info;
                case ScenarioEventType.Welcome:
                    return TimelineIconIds.Welcome;
                case ScenarioEventType.Control:
                    return TimelineIconIds.Control;
                case ScenarioEventType.PlayAudio:
                    return TimelineIconIds.Audio;
                case ScenarioEventType.PlayVideo:
                    return TimelineIconIds.Video;
                case ScenarioEventType.Image:
                    return TimelineIconIds.Image;
                case ScenarioEventType.PlayFlash:
                    return TimelineIconIds.Flash;
                case ScenarioEventType.RadioInject:
                    return TimelineIconIds.Radio;
                case ScenarioEventType.PhoneCall:
                    return TimelineIconIds.PhoneCall;
                case ScenarioEventType.Email:
                    return TimelineIconIds.Email;
                case ScenarioEventType.TextMessage:
                    return TimelineIconIds.TextMessage;
                case ScenarioEventType.Question:
                    return TimelineIconIds.Question;
                case ScenarioEventType.BranchPoint:
                    return TimelineIconIds.BranchPoint;
                case ScenarioEventType.Discussion:
                    return TimelineIconIds.Discussion;
                 case ScenarioEventType.Whiteboard:
                    return TimelineIconIds.Whiteboard;
                 case ScenarioEventType.SocialMedia:
                    return TimelineIconIds.SocialMedia;
                default:
                    return eventType.ToString();
            }
        }

        public static bool IsPresentationSite(RoleType roleType)
        {
            // A presentation site counts as such both with and without a facilitator.
            return roleType == RoleType.PresentationSite || roleType == RoleType.PresentationSiteWithoutFacilitator;
        }

        /// <summary>
        /// Functional exercises get ExerciseFramework_ADX_2017 when
        /// LicenseService.IsAerodromeXProduct is true, and ExerciseFramework_FX_Legacy otherwise.
        /// Tabletop exercises get the TTX legacy framework for existing scenarios and the advanced
        /// one for new ones. Any other value throws. A new framework instance is built on each
        /// call.
        /// </summary>
        public static IExerciseFramework GetDefaultFrameworkIdForScenarioType(ScenarioType scenarioType, bool isExistingScenario)
        {
            switch (scenarioType)
            {
                case ScenarioType.RealTimeFunctionalExercise:
                case ScenarioType.GuidedFunctionalExercise:
                    if (LicenseService.IsAerodromeXProduct) return new ExerciseFramework_ADX_2017();
                    return new ExerciseFramework_FX_Legacy(); // this is old standard f/x not the new legacy option
                case ScenarioType.TabletopExercise:
                    if (isExistingScenario) return new ExerciseFramework_TTX_Legacy();
                    return new ExerciseFramework_TTX_Advanced();
                default:
                    throw new ArgumentOutOfRangeException("scenarioType", scenarioType, null);
            }
        }
    }
}
