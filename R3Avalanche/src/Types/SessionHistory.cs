/*
 * Keeps the recorded history of a session as timeline items on a TimelineRegionBase, with duration
 * measured in seconds. Items can be loaded in bulk with optional progress reporting, which
 * afterwards resizes the region to fit them, or added one at a time through AddItem. Lookups scan
 * every item for HistoryItemDetails matching a scenario event id, a history item id or a
 * submission type. CleanUpProblem puts audio bookmark submissions in order and trims their start
 * times and durations to lie within the region's duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Utils;
using System.Timers;
using System.Collections;
using System.Runtime.Serialization;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// This class only contains session history.
    /// </summary>
    [Serializable]
    public class SessionHistory : TimelineRegionBase
    {
        public SessionHistory()
        {            
            // A new empty history starts at 60 seconds long.
            duration = 60;
        }        

        /// <summary>
        /// Copy constructor.  This will create an almost-identical deep copy,
        /// minus the actual URL's of clips that were originally loaded into the copyFrom region.
        /// </summary>
        /// <param name="reference"></param>
        public SessionHistory( SessionHistory reference )
        {            
            // Copies the whole state of the reference into this instance through the base class
            // copy routine.
            CopySafelyAcrossAppDomains(reference, this);
        }

        public void CopyDetailsFrom( SessionHistory reference )
        {
            // Copying an instance into itself would do nothing useful, so it returns early.
            if (this == reference) return;

            CopyDetailsFrom(ClientConstants.SCENARIO_ASSESSOR_EXECUTOR_ID, reference);
        }

        #region ISerializable Members

        /// <summary>
        /// Serialization ctor required by ISerializable
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected SessionHistory( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }


        #endregion

        public SessionHistory( ICollection<HistoryItemDetails> items, ProgressHandler progressHandler = null )
        {
            registerKnownHistoryItems(items, progressHandler);
        }

        #region Private methods

        /// <summary>
        /// Adds each item and reports progress every 200 items, so 1000 items report 0, 0.2, 0.4,
        /// 0.6 and 0.8 but never 1.0. With null or empty input the loop is skipped and only the
        /// duration is refitted.
        /// </summary>
        void registerKnownHistoryItems( ICollection<HistoryItemDetails> items, ProgressHandler progressHandler = null )
        {
            if (items != null)
            {
                long count = items.Count;
                long index = 0;
                foreach (var item in items)
                {
                    addItem(null, item, false, false, true);

                    if ((index % 200) == 0 && progressHandler != null)
                    {
                        // The fraction is computed in double; a zero count never gets here because
                        // the loop has no items to run on.
                        progressHandler(index / (double)count, 1.0);
                    }
                    index++;
                }
            }
            // The duration is refitted once, after all items are in, rather than for each item.
            adjustDurationToFitItems(null);
        }
        #endregion Private methods

        public void LoadExistingHistoryItems( HistoryItemDetails[] items )
        {
            registerKnownHistoryItems(items);
        }


        /// <summary>
        /// Linear scan over all items; items with no EventDetails are skipped, and the result is an
        /// empty array when nothing matches.
        /// </summary>
        public HistoryItemDetails[] FindHistoryItemsForScenarioEventId( Guid scenario_event_id )
        {
            ArrayList matches = new ArrayList();
            foreach (ITimelineItem item in allItems)
            {
                if (item is HistoryItemDetails)
                {
                    HistoryItemDetails history_item = item as HistoryItemDetails;
                    if (history_item.EventDetails != null && history_item.EventDetails.UniqueItemId == scenario_event_id)
                    {
                        matches.Add(item);
                    }
                }
            }

            HistoryItemDetails[] results = new HistoryItemDetails[matches.Count];
            matches.CopyTo(results, 0);
            return (results);
        }

        /// <summary>
        /// Returns the first item in allItems order whose id matches, or null if none does.
        /// </summary>
        public HistoryItemDetails FindHistoryItemWithGuid( Guid historyItemGuid )
        {
            foreach (ITimelineItem item in allItems)
            {
                if (item is HistoryItemDetails)
                {
                    HistoryItemDetails history_item = item as HistoryItemDetails;

                    if (history_item.UniqueId == historyItemGuid)
                        return (history_item);
                }
            }
            return (null);
        }

        public override double RecommendedSpaceAfterLastEvent
        {
            get
            {
                return (60.0);
            }
        }

        /// <summary>
        /// Single adds pass flags that differ from the bulk load in registerKnownHistoryItems.
        /// </summary>
        public override void AddItem( string executorId, ITimelineItem item, bool expandRegionToFit )
        {
            addItem(executorId, item, expandRegionToFit, true, true);
        }

        /// <summary>
        /// Serialize into a string
        /// </summary>
        /// <returns></returns>
        public string ToText()
        {
            return SerializeUtils.ToText(this);
        }

        /// <summary>
        /// Deserialize from a string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static SessionHistory FromText( string text )
        {
            // The as cast yields null when the text deserializes to something other than a
            // SessionHistory.
            return SerializeUtils.FromText(text) as SessionHistory;
        }

        /// <summary>
        /// Collects attachment submissions whose Duration is exactly zero seconds, in item order.
        /// </summary>
        public List<IUserSubmissionWithAttachment> GetSubmissionWithZeroDuration()
        {
            List<IUserSubmissionWithAttachment> submissions = new List<IUserSubmissionWithAttachment>();
            foreach (var timelineItem in allItems)
            {
                if (timelineItem is HistoryItemDetails)
                {                    
                    HistoryItemDetails historyItem = (HistoryItemDetails)timelineItem;
                    if (historyItem.UserSubmission is IUserSubmissionWithAttachment)
                    {
                        if (((IUserSubmissionWithAttachment)historyItem.UserSubmission).Duration.TotalSeconds == 0)
                        {
                            submissions.Add((IUserSubmissionWithAttachment)historyItem.UserSubmission);
                        }
                    }
                }
            }
            return submissions;
        }

        public List<T> GetSubmissionsWithType<T>() where T : IUserSubmission
        {
            // Keeps only history items of type UserSubmission whose submission is a T, then
            // returns the submissions themselves.
            return GetAllItems()
                .Filter(item => item is HistoryItemDetails)                
                .ConvertAll(item => (HistoryItemDetails)item)
                .Filter(item => item.Type == HistoryItemType.UserSubmission && item.UserSubmission is T)
                .ConvertAll(sub => (T)(sub.UserSubmission));
        }


        public void CleanUpProblem()
        {
            extendAudioSubmissionDurations();
        }

        /// <summary>
        /// Uses the region length as the end point. Example with a 60 second history: submissions
        /// at 10.7s with MaxValue duration, 30.2s with 5s, and 58s with MaxValue. The first is
        /// floored to 10s and runs to the next start, which is still the unfloored 30.2s, giving
        /// 20.2s. The second becomes 30s with 5s. The last runs to 60s, giving 2s. A submission at
        /// 55s lasting 10s overshoots by 5s and is cut to 5s.
        /// </summary>
        private void extendAudioSubmissionDurations()
        {
            var duration = TimeSpan.FromSeconds(this.duration);

            var submissions = GetSubmissionsWithType<AudioBookmarkSubmission>();
            // Sorting by start time is what makes submissions[i + 1] the next bookmark when an
            // open-ended duration is filled in.
            submissions.Sort(compareSubmission);

            for (int i = 0; i < submissions.Count; i++)
            {
                var submission = submissions[i];

                //Set all times to whole number of seconds
                submission.StartTime = TimeSpan.FromSeconds(Math.Floor(submission.StartTime.TotalSeconds));
                // TimeSpan.MaxValue marks a submission with no end; it is given the time up to the
                // next submission's start, or up to the end of the history for the last one.
                if (submission.Duration == TimeSpan.MaxValue)
                {
                    var nextStartTime = duration;
                    if (i + 1 < submissions.Count)
                    {
                        nextStartTime = submissions[i + 1].StartTime;
                    }
                    submission.Duration = (nextStartTime) - submission.StartTime;
                }
                // A positive delta is the number of seconds the submission runs past the history's
                // end, and it is cut from the duration.
                var delta = submission.StartTime.TotalSeconds + submission.Duration.TotalSeconds - duration.TotalSeconds;
                if (delta > 0)
                {
                    submission.Duration -= TimeSpan.FromSeconds(delta);
                }
            }
        }

        private int compareSubmission( AudioBookmarkSubmission x, AudioBookmarkSubmission y )
        {
            // Taking the sign turns the long tick difference into -1, 0 or 1, so the result never
            // has to fit an int.
            return Math.Sign(x.StartTime.Ticks - y.StartTime.Ticks);
        }
    }
}
