/*
 * Holds shared exercise settings: three flags for audio recording, video conferencing and
 * always-on participant playback, plus per-login content download progress and submitted question
 * responses. Local reads and writes go through SharingController's read and write locks, and the
 * flag setters raise a change event only when the value differs. Remote updates arrive in
 * HandleSyncFieldUpdated, which copies each field present in the incoming dictionary and then
 * raises the matching events. Every event is handed to ThreadPoolInvoker.Queue rather than invoked
 * inline. The nested conflict resolver merges concurrent edits to progress and responses instead
 * of letting one side win.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObjectSynchronization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [SharingModeAttribute(SharingMode.ManualSharing)]
    public class ExerciseState : ISharedObject
    {
        public const string EXERCISE_STATE_SYNC_ID = "ES";
        /// <summary>
        /// Empty constructor required by clonable code.
        /// </summary>
        public ExerciseState()
        {
            // Defaults are recording and conferencing on and playback-always off, with empty
            // progress and response collections so the accessors start with collections to work
            // on.
            audioRecordingEnabled = true;
            videoConferencingEnabled = true;
            participantAudioPlaybackAlwaysEnabled = false;
            contentCachingDownloadProgress = new SharedDictionary<string,double>();
            questionResponses = new SharedList<QuestionResponse>();
        }

        [SharedField]
        private bool audioRecordingEnabled;
        public event ExerciseStatePropertyChangedEventHandler OnRecordingEnabledChanged;
        /// <summary>
        /// Reads take the read lock and writes take the write lock. Only a real change stores the
        /// value and queues OnRecordingEnabledChanged, so setting the same value twice raises the
        /// event once.
        /// </summary>
        public bool AudioRecordingEnabled
        {
            get
            {
                using (SharingController.ReadLock())
                {
                    return audioRecordingEnabled;
                }
            }
            set
            {
                using (SharingController.Lock())
                {
                    if (audioRecordingEnabled != value)
                    {
                        audioRecordingEnabled = value;
                        fireRecordingEnabledChangedEventHandler();
                    }
                }
            }
        }

        [SharedField]
        private bool videoConferencingEnabled;
        public event ExerciseStatePropertyChangedEventHandler OnVideoConferencingEnabledChanged;
        /// <summary>
        /// Follows the same pattern as AudioRecordingEnabled: no event is raised when the new value
        /// equals the current one.
        /// </summary>
        public bool VideoConferencingEnabled
        {
            get
            {
                using (SharingController.ReadLock())
                {
                    return videoConferencingEnabled;
                }
            }
            set
            {
                using (SharingController.Lock())
                {
                    if (videoConferencingEnabled != value)
                    {
                        videoConferencingEnabled = value;
                        fireVideoConferencingEnabledChangedEventHandler();
                    }
                }
            }
        }

        [SharedField]
        private bool participantAudioPlaybackAlwaysEnabled;
        public event ExerciseStatePropertyChangedEventHandler OnParticipantAudioPlaybackAlwaysEnabledChanged;
        /// <summary>
        /// Follows the same pattern again: the value is stored and the event queued only when it
        /// differs.
        /// </summary>
        public bool ParticipantAudioPlaybackAlwaysEnabled
        {
            get
            {
                using (SharingController.ReadLock())
                {
                    return participantAudioPlaybackAlwaysEnabled;
                }
            }
            set
            {
                using (SharingController.Lock())
                {
                    if (participantAudioPlaybackAlwaysEnabled != value)
                    {
                        participantAudioPlaybackAlwaysEnabled = value;
                        fireParticipantAudioPlaybackAlwaysEnabledChangedEventHandler();
                    }
                }
            }
        }

        /// <summary>
        /// Appends under the write lock without checking for a response with the same Id and
        /// without raising any event.
        /// </summary>
        public void SubmitQuestionResponse(QuestionResponse response)
        {
            using (SharingController.Lock())
            {
                questionResponses.Add(response);
            }
        }

        [SharedField]
        private SharedDictionary<string, double> contentCachingDownloadProgress;
        public event System.Action OnContentCachingUpdated = null;

        /// <summary>
        /// Takes a snapshot of the users who have finished downloading this exercise.  This value should not be modified directly.
        /// </summary>
        public Dictionary<string, double> GetContentCachingProgressSnapshot()
        {
            using (SharingController.ReadLock())
            {
                return new Dictionary<string, double>(contentCachingDownloadProgress);
            }
        }

        /// <summary>
        /// Averages the stored progress values, so {a: 0.5, b: 1.0} gives 0.75. With no entries
        /// this is 0/0, which is NaN for double.
        /// </summary>
        public double GetContentCachingTotalProgress()
        {
            using (SharingController.ReadLock())
            {
                return contentCachingDownloadProgress.Values.Sum() / contentCachingDownloadProgress.Count;
            }
        }


        /// <summary>
        /// Adds or overwrites one login's progress. The event is queued after the lock is released
        /// and is raised even when the value is unchanged.
        /// </summary>
        public void SetContentCachingDownloadForLogin(string login, double progress)
        {
            using (SharingController.Lock())
            {
                contentCachingDownloadProgress[login] = progress;
            }

            fireOnContentCachingUpdated();
        }

        /// <summary>
        /// Clears every login's progress and then raises OnContentCachingUpdated outside the lock.
        /// </summary>
        public void ClearContentCachingDownload()
        {
            using (SharingController.Lock())
            {
                contentCachingDownloadProgress.Clear();
            }

            fireOnContentCachingUpdated();
        }

        /// <summary>
        /// Removing a login that isn't present still raises OnContentCachingUpdated.
        /// </summary>
        public void RemoveContentCachingDownloadForLogin(string login)
        {
            using (SharingController.Lock())
            {
                contentCachingDownloadProgress.Remove(login);
            }

            fireOnContentCachingUpdated();
        }

        [SharedField]
        private SharedList<QuestionResponse> questionResponses;

        public List<QuestionResponse> GetQuestionResponsesSnapshot()
        {
            using (SharingController.ReadLock())
            {
                return new List<QuestionResponse>(questionResponses);
            }
        }

        /// <summary>
        /// Starts as a SimpleSharingController, and the property rebuilds one if the field is null,
        /// so SharingController never returns null.
        /// </summary>
        private ISharingController sharingController = new SimpleSharingController();
        public ISharingController SharingController
        {
            get 
            {
                if (sharingController == null)
                {
                    sharingController = new SimpleSharingController();
                }

                return sharingController; 
            }
            // Assigning null installs a fresh SimpleSharingController instead of storing null.
            set
            {
                sharingController = value;
                if (sharingController == null)
                {
                    sharingController = new SimpleSharingController();
                }
            }
        }

        /// <summary>
        /// Applies remote values keyed by field name, touching only the keys present; the boolean
        /// casts require each of those values to be a bool. Fields are assigned directly, without
        /// the properties' change check, so an event follows for every key present even if the
        /// value is the same.
        /// </summary>
        public void HandleSyncFieldUpdated(Dictionary<string, object> latestStates)
        {
            bool raiseAudioRecordingEnabledEvent = false;
            if (latestStates.ContainsKey("audioRecordingEnabled"))
            {
                audioRecordingEnabled = (bool)latestStates["audioRecordingEnabled"];
                raiseAudioRecordingEnabledEvent = true;
            }

            bool raiseVideoConferencingEnabledEvent = false;
            if (latestStates.ContainsKey("videoConferencingEnabled"))
            {
                videoConferencingEnabled = (bool)latestStates["videoConferencingEnabled"];
                raiseVideoConferencingEnabledEvent = true;
            }

            bool raiseParticipantAudioPlaybackAlwaysEnabledEvent = false;
            if (latestStates.ContainsKey("participantAudioPlaybackAlwaysEnabled"))
            {
                participantAudioPlaybackAlwaysEnabled = (bool)latestStates["participantAudioPlaybackAlwaysEnabled"];
                raiseParticipantAudioPlaybackAlwaysEnabledEvent = true;
            }

            bool raiseContentCachingDownloadEvent = false;
            if (latestStates.ContainsKey("contentCachingDownloadProgress"))
            {
                // FillState updates the field by reference from the entry of the same name in
                // latestStates.
                SyncUtils.FillState("contentCachingDownloadProgress", latestStates, ref contentCachingDownloadProgress);
                raiseContentCachingDownloadEvent = true;
            }

            bool raiseQuestionResponsesEvent = false;
            if (latestStates.ContainsKey("questionResponses"))
            {
                SyncUtils.FillState("questionResponses", latestStates, ref questionResponses);
                raiseQuestionResponsesEvent = true;
            }

            // Events are queued only after every field has been assigned, so handlers see the
            // whole update. questionResponses has no event to raise.
            if (raiseContentCachingDownloadEvent)
            {
                fireOnContentCachingUpdated();
            }

            if (raiseAudioRecordingEnabledEvent)
            {
                fireRecordingEnabledChangedEventHandler();
            }

            if (raiseVideoConferencingEnabledEvent)
            {
                fireVideoConferencingEnabledChangedEventHandler();
            }

            if (raiseParticipantAudioPlaybackAlwaysEnabledEvent)
            {
                fireParticipantAudioPlaybackAlwaysEnabledChangedEventHandler();
            }
        }

        /// <summary>
        /// The subscriber check runs inside the queued delegate, so what counts is the handlers
        /// attached when the delegate runs, not when it was queued.
        /// </summary>
        private void fireOnContentCachingUpdated()
        {
            ThreadPoolInvoker.Queue(() =>
            {
                if (OnContentCachingUpdated != null)
                {
                    OnContentCachingUpdated();
                }
            });
        }

        public void HandleSyncObjectUnsubscribed()
        {
        }

        private void fireRecordingEnabledChangedEventHandler()
        {
            ThreadPoolInvoker.Queue(() =>
            {
                if (OnRecordingEnabledChanged != null)
                {
                    OnRecordingEnabledChanged(this);
                }
            });
        }

        private void fireVideoConferencingEnabledChangedEventHandler()
        {
            ThreadPoolInvoker.Queue(() =>
            {
                if (OnVideoConferencingEnabledChanged != null)
                {
                    OnVideoConferencingEnabledChanged(this);
                }
            });
        }

        private void fireParticipantAudioPlaybackAlwaysEnabledChangedEventHandler()
        {
            ThreadPoolInvoker.Queue(() => 
            {
                if(OnParticipantAudioPlaybackAlwaysEnabledChanged != null)
                {
                    OnParticipantAudioPlaybackAlwaysEnabledChanged(this);
                }
            });
        }

        /// <summary>
        /// Resolves a sync conflict by merging. Progress is merged per login through
        /// SyncUtilsPlus.MergeDictionary with handleProgressResolution, and responses as a union
        /// deduplicated by Id. Each merged collection replaces the field on the ExerciseState as a
        /// new shared object.
        /// </summary>
        public class ExerciseStateConflictResolver : ISharedObjectConflictResolver
        {
            /// <summary>
            /// For ExerciseState we merge progress and questions
            /// </summary>
            public void ResolvesConflict(ISharedObject sharedObject, List<string> changeDescriptions, Dictionary<string, object> oldBaseState, Dictionary<string, object> uncommitedChanges)
            {
                ExerciseState exerciseState = (ExerciseState)sharedObject;
                // Only fields present in uncommitedChanges are merged. oldBaseState must then hold
                // the same key with the same shared collection type, or the indexer or cast
                // throws.
                if (uncommitedChanges.ContainsKey("contentCachingDownloadProgress"))
                {
                    //Just grab exercise progress that has greater
                    //than what we have
                    var old = (SharedDictionary<string, double>)oldBaseState["contentCachingDownloadProgress"];
                    var uncommited = (SharedDictionary<string, double>)uncommitedChanges["contentCachingDownloadProgress"];
                    var newdict = SyncUtilsPlus.MergeDictionary(old, uncommited,
                        exerciseState.contentCachingDownloadProgress,
                        handleProgressResolution);
                    exerciseState.contentCachingDownloadProgress = new SharedDictionary<string, double>(newdict);

                }

                if (uncommitedChanges.ContainsKey("questionResponses"))
                {
                    var old = (SharedList<QuestionResponse>) oldBaseState["questionResponses"];
                    var uncommited = (SharedList<QuestionResponse>) uncommitedChanges["questionResponses"];
                    // Join the old, uncommitted and current entries, keeping one entry per response id
                    var newlist = (from x in old.Union(uncommited).Union(exerciseState.questionResponses)
                                   group x by x.Id
                                       into g
                                       select g.First());
                    // Grouping keeps the first item seen for each Id, and the sequence runs old,
                    // then uncommitted, then current. When two versions share an Id, the old base
                    // version is kept.
                    exerciseState.questionResponses = new SharedList<QuestionResponse>(newlist);

                }
            }

            

            /// <summary>
            /// Picks the larger of the uncommitted and current progress, so 0.4 and 0.7 gives 0.7
            /// and progress never moves backwards in a merge. If either side has no value, the
            /// result is an empty NullableValue.
            /// </summary>
            private NullableValue<double> handleProgressResolution(NullableValue<double> oldvalue, NullableValue<double> uncommittedvalue, NullableValue<double> newvalue)
            {
                if (!uncommittedvalue.HasValue || !newvalue.HasValue)
                {
                    return new NullableValue<double>();
                }

                var uncommittedvalrev = uncommittedvalue.HasValue ? uncommittedvalue.Value : 0;
                var newvalrev = newvalue.HasValue ? newvalue.Value : 0;
                var max = Math.Max(uncommittedvalrev, newvalrev);
                return new NullableValue<double>(max);
            }
        }
    }
}
