/*
 * Owns the ordered list of top-level timeline tracks. Factory methods build each kind of track
 * with its row layout and register it through addTrack. Additions raise OnTracksChanged, which can
 * be deferred between BeginUpdate and EndUpdate. Height changes from any track are forwarded at
 * once as OnTracksHeightChanged. Highlighting, renaming and row-visibility requests are pushed
 * down to the tracks, walking either the top-level list or the flattened hierarchy.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Timeline
{
    public class TracksModel
    {
        private List<TrackModel> tracks;

        private bool updating;
        private bool pending_change_event;
        private bool pending_height_change_event;

        /// <summary>
        /// UNKNOWN_TRACK here means nothing is highlighted.
        /// </summary>
        private TrackReference hilitTrack = TrackReference.UNKNOWN_TRACK;

        public event EventHandler OnTracksChanged;
        public event EventHandler OnTracksHeightChanged;


        public TracksModel()
        {
            tracks = new List<TrackModel>();
        }


        /// <summary>
        /// A nested call is ignored, so the first EndUpdate closes the batch.
        /// </summary>
        public void BeginUpdate()
        {
            if (!updating)
            {
                updating = true;
                pending_change_event = false;
                pending_height_change_event = false;
            }
        }


        /// <summary>
        /// Raises the deferred change event once if any track was added while batching.
        /// </summary>
        public void EndUpdate()
        {
            updating = false;
            if (pending_change_event) { fireTracksChangedEvent(); }
            if (pending_height_change_event) { fireTracksHeightChangedEvent(); }
            pending_change_event = false;
            pending_height_change_event = false;
        }


        public void AddControlTrack()
        {
            TrackModel track = new TrackModel(
                ScenarioEventZone.Control, "Scenario Flow", 
                TrackType.SpecialItems, 0);
            track.AddTrackRow(TrackRowId.MainRow, TrackRowDetailLevel.Low);
            addTrack(track);
        }


        public void AddGlobalTrack(bool assessable)
        {
            TrackModel track = new TrackModel(
                ScenarioEventZone.Global, "", 
                getTrackType(assessable), 0);
            track.AddTrackRow(TrackRowId.MainRow, TrackRowDetailLevel.Low);
            addTrack(track);
        }

        
        public void AddGlobalTrackWithRoleName(bool assessable, string roleTitle)
        {
            TrackModel track = new TrackModel(
                ScenarioEventZone.Global, roleTitle,
                getTrackType(assessable), 0);
            track.AddTrackRow(TrackRowId.MainRow, TrackRowDetailLevel.Low);
            addTrack(track);
        }


        /// <summary>
        /// The scores row is left out for tabletop exercises. Only the comments row is added for
        /// them.
        /// </summary>
        public void AddGroupAssessmentTrack(ScenarioType scenarioType)
        {
            TrackModel track = new TrackModel(
                ScenarioEventZone.Global, "Feedback For Group",
                TrackType.AssessmentOnly, 0);

            if (scenarioType != ScenarioType.TabletopExercise)
            {
                track.AddTrackRow(TrackRowId.ScoresRow, TrackRowDetailLevel.Low);    
            }
            track.AddTrackRow(TrackRowId.CommentsRow, TrackRowDetailLevel.Low);

            addTrack(track);
        }


        public void AddLocationTrack(TrackReference locationTrack, bool assessable)
        {
            assertTrackReferenceWithType(locationTrack, ScenarioEventZone.Location);
            TrackModel track = new TrackModel(locationTrack, getTrackType(assessable), 0);
            track.AddTrackRow(TrackRowId.MainRow, TrackRowDetailLevel.Low);
            addTrack(track);
        }


        public void AddRoleTrack(TrackReference roleTrack, bool assessable, int indentationLevel)
        {
            assertTrackReferenceWithType(roleTrack, ScenarioEventZone.Role);
            TrackModel track = new TrackModel(roleTrack, getTrackType(assessable), indentationLevel);
            track.AddTrackRow(TrackRowId.MainRow, TrackRowDetailLevel.Low);
            addTrack(track);
        }


        /// <summary>
        /// Calls Devel.DebuggerBreak before throwing ArgumentException when the reference's zone
        /// type does not match the expected one.
        /// </summary>
        private static void assertTrackReferenceWithType(TrackReference trackReference, ScenarioEventZone zoneType)
        {
            if (trackReference.ZoneType != zoneType)
            {
                Devel.DebuggerBreak();
                throw new ArgumentException("Assertion to zone type failed.");
            }            
        }


        /// <summary>
        /// Adds main, actions, audio, optional scores and comments rows in that order, each with
        /// its own detail level. Scores is skipped for tabletop exercises. The roles argument is
        /// not stored.
        /// </summary>
        public void AddPersonTrack(string personName, string[] roles, bool assessable, ScenarioType scenarioType)
        {
            TrackModel track = new TrackModel(
                ScenarioEventZone.Person, personName,
                getTrackType(assessable), 0);
            track.AddTrackRow(TrackRowId.MainRow, TrackRowDetailLevel.Low);
            track.AddTrackRow(TrackRowId.ActionsRow, TrackRowDetailLevel.Low);
            track.AddTrackRow(TrackRowId.AudioRow, TrackRowDetailLevel.High);
            if (scenarioType != ScenarioType.TabletopExercise)
            {
                track.AddTrackRow(TrackRowId.ScoresRow, TrackRowDetailLevel.Medium);
            }
            track.AddTrackRow(TrackRowId.CommentsRow, TrackRowDetailLevel.Medium);

            addTrack(track);
        }


        public void AddSimEnvironmentStatesTrack()
        {
            TrackModel track = new TrackModel(
                ScenarioEventZone.SimEnvironment, "Variables",
                TrackType.ItemsOnly, 0);
            track.AddTrackRow(TrackRowId.MainRow, TrackRowDetailLevel.Low);

            addTrack(track);
        }


        public void AddApplicationStatesTrack()
        {
            TrackModel track = new TrackModel(
                ScenarioEventZone.ApplicationStates, "Applications",
                TrackType.ItemsOnly, 0);
            track.AddTrackRow(TrackRowId.MainRow, TrackRowDetailLevel.Low);

            addTrack(track);
        }


        public void AddSimulationWarningsTrack()
        {
            TrackModel track = new TrackModel(
                ScenarioEventZone.SimulationWarnings, "Exercise History",
                TrackType.ItemsOnly, 0);
            track.AddTrackRow(TrackRowId.MainRow, TrackRowDetailLevel.Low);

            addTrack(track);
        }


        public void AddSeparatorTrack(string caption)
        {
            TrackModel track = new TrackModel(
                ScenarioEventZone.None, caption,
                TrackType.SeparatorTrack, 0);
            track.AddTrackRow(TrackRowId.SeparatorRow, TrackRowDetailLevel.Low);

            addTrack(track);
        }


        /// <summary>
        /// Role references become an unassessable role track at indentation 0, and Location
        /// references become an unassessable location track. Any other zone type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void AddUnusedItemsTrack(TrackReference trackReference)
        {
            switch (trackReference.ZoneType)
            {
                case ScenarioEventZone.Role:
                    AddRoleTrack(trackReference, false, 0);
                    break;

                case ScenarioEventZone.Location:
                    AddLocationTrack(trackReference, false);
                    break;
                    
                default:
                    throw new ArgumentOutOfRangeException("Overflow items should never be expected on tracks of type " + trackReference.ZoneType);
            }
        }




        /// <summary>
        /// Subscribes to the track's height event before announcing the change, so listeners
        /// reacting to it also receive later height changes.
        /// </summary>
        private void addTrack(TrackModel track)
        {
            tracks.Add(track);
            track.OnHeightChanged += handleTrackHeightChanged;
            handleTracksChanged();
        }

        
        private void removeTrack(TrackModel track)
        {
            if (tracks.Contains(track))
            {
                track.OnHeightChanged -= handleTrackHeightChanged;
                tracks.Remove(track);
            }
        }
        

        /// <summary>
        /// Forwarded immediately, even inside a BeginUpdate batch.
        /// </summary>
        private void handleTrackHeightChanged(object sender, EventArgs e)
        {
            if (OnTracksHeightChanged != null)
            {
                OnTracksHeightChanged(this, null);
            }
        }


        private static TrackType getTrackType(bool assessable)
        {
            return assessable ? TrackType.ItemsAndAssessment : TrackType.ItemsOnly;
        }


        public TrackModel[] GetTracksInHierarchyOrder()
        {
            return flattenTrackHierarchyToList();
        }


        /// <summary>
        /// Looks only at top-level tracks. An unmatched reference does nothing.
        /// </summary>
        public void EnsureTrackRowVisible(TrackReference trackReference, TrackRowId rowPlacement)
        {
            TrackModel track = findTrackModel(trackReference);
            if (track != null)
            {
                track.EnsureTrackRowVisible(rowPlacement);
            }
        }


        /// <summary>
        /// Uses TrackReference's == operator and returns the first match, or null.
        /// </summary>
        private TrackModel findTrackModel(TrackReference trackReference)
        {
            foreach (TrackModel track in tracks)
            {
                if (track.TrackReference == trackReference)
                {
                    return track;
                }
            }
            return null;
        }


        private void handleTracksChanged()
        {
            if (updating)
            {
                pending_change_event = true;
                return;
            }
            fireTracksChangedEvent();
        }
        
        
        private void fireTracksChangedEvent()
        {
            if (OnTracksChanged != null)
            {
                OnTracksChanged(this, null);
            }
        }


        private void fireTracksHeightChangedEvent()
        {
            if (OnTracksChanged != null)
            {
                OnTracksChanged(this, null);
            }
        }

        /// <summary>
        /// Concatenates each top-level track's pre-order list in insertion order, so sub-tracks
        /// follow their parent.
        /// </summary>
        public TrackModel[] flattenTrackHierarchyToList()
        {
            List<TrackModel> list = new List<TrackModel>();
            foreach (TrackModel track in tracks)
            {
                TrackModel[] trackList = track.FlattenTrackHierarchyToList();
                list.AddRange(trackList);
            }
            return list.ToArray();
        }


        public TrackReference HilitTrack
        {
            get { return hilitTrack; }
            set
            {
                hilitTrack = value;
                refreshHilitTracks();
            }
        }


        private void refreshHilitTracks()
        {
            TrackModel[] tracks = flattenTrackHierarchyToList();

            foreach (TrackModel track in tracks)
            {
                // When no track is highlighted, every track ends up undimmed and hilited.
                // Otherwise only tracks equal to hilitTrack stay hilited. For example, with three
                // tracks and the second highlighted, the first and third are dimmed. Each setter
                // raises that track's OnChanged, so each track raises two events.
                bool isTrackDimmed = hilitTrack != TrackReference.UNKNOWN_TRACK && 
                    track.TrackReference != hilitTrack;

                track.TrackDimmed = isTrackDimmed;
                track.TrackHilited = !isTrackDimmed;
            }
        }


        /// <summary>
        /// Empties the list without raising OnTracksChanged and without unsubscribing from the
        /// tracks' height events.
        /// </summary>
        public void Clear()
        {
            tracks.Clear();
        }


        public void DebugState(string reason)
        {
            foreach (TrackModel track in GetTracksInHierarchyOrder())
            {
            }
        }


        public void RenameTrackReference(TrackSpecification oldValue, TrackSpecification newValue)
        {
            foreach (TrackModel track in tracks)
            {
                track.RenameTrackReference(oldValue, newValue);
            }
        }


        /// <summary>
        /// Needs both Equals on the references and equal zone titles. Only top-level tracks are
        /// checked.
        /// </summary>
        public bool ContainsTrack(TrackReference track)
        {
            foreach (TrackModel model in tracks)
            {
                if (object.Equals(model.TrackReference, track) && track.ZoneTitle == model.ZoneTitle)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Matches on zone type and title only, and returns the stored track's own reference. If
        /// nothing matches, it returns UNKNOWN_TRACK.
        /// </summary>
        public TrackReference FindTrack(TrackReference track)
        {
            foreach (TrackModel model in tracks)
            {
                if ((track.ZoneType == model.ZoneType) && (track.ZoneTitle == model.ZoneTitle))
                {
                    return model.TrackReference;
                }
            }
            return TrackReference.UNKNOWN_TRACK;
        }
    }
}
