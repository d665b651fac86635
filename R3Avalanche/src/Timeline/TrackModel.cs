/*
 * Models one timeline track. It holds display flags, an indentation level, child tracks sorted by
 * title, and a TrackRowsModel of rows. Changes to the flags, indentation or reference raise
 * OnChanged. Row visibility changes from the rows model are forwarded as OnHeightChanged, so a
 * parent such as TracksModel can recompute layout. Child tracks form a tree that can be flattened
 * depth-first or have its references renamed recursively. Dispose detaches the handler from the
 * rows model.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Timeline
{
    public class TrackModel : IDisposable
    {
        private TrackReference trackReference;

        private TrackType trackType;

        private bool trackHidden;
        private bool trackDimmed;
        private bool trackHilited;
        private int indentationLevel;

        private readonly TrackRowsModel rowsModel;

        private SortedDictionary<string, TrackModel> subTracks;


        public event EventHandler OnHeightChanged;

        public event EventHandler OnChanged;


        public TrackModel(ScenarioEventZone zoneType, string zoneTitle, TrackType trackType, int indentationLevel)
            : this(new TrackReference(zoneType, zoneTitle), trackType, indentationLevel)
        {
        }


        public TrackModel(TrackReference trackReference, TrackType trackType, int indentationLevel)
        {
            // Stores a new TrackReference built from the argument, not the caller's own instance.
            this.trackReference = new TrackReference(trackReference);
            this.trackType = trackType;
            trackHidden = false;

            trackDimmed = false;
            trackHilited = false;
            subTracks = new SortedDictionary<string, TrackModel>();

            rowsModel = new TrackRowsModel();
            // Subscribes here so that visibility changes made inside the rows model reach this
            // track's height listeners.
            rowsModel.OnTrackRowsChanged += handleTrackRowsChanged;

            this.indentationLevel = indentationLevel;
        }


        /// <summary>
        /// Only removes the rows-model subscription. Sub-tracks are not disposed here.
        /// </summary>
        public void Dispose()
        {
            rowsModel.OnTrackRowsChanged -= handleTrackRowsChanged;
        }


        private void handleTrackRowsChanged(object sender, EventArgs e)
        {
            if (OnHeightChanged != null)
            {
                OnHeightChanged(this, null);
            }
        }


        /// <summary>
        /// The first track added under a title wins. A later add with the same title is silently
        /// ignored.
        /// </summary>
        public void AddSubTrack(string trackTitle, TrackModel track)
        {
            if (!subTracks.ContainsKey(trackTitle))
            {
                subTracks[trackTitle] = track;
            }
        }


        public bool ContainsSubTrack(string trackTitle)
        {
            return subTracks.ContainsKey(trackTitle);
        }


        /// <summary>
        /// Throws KeyNotFoundException for an unknown title, so check ContainsSubTrack first.
        /// </summary>
        public TrackModel GetSubTrack(string trackTitle)
        {
            return subTracks[trackTitle];
        }


        /// <summary>
        /// Builds a new array on each call, ordered by the SortedDictionary's title comparison, not
        /// by insertion order.
        /// </summary>
        public TrackModel[] SubTracks
        {
            get
            {
                TrackModel[] tracks = new TrackModel[subTracks.Count];
                subTracks.Values.CopyTo(tracks, 0);
                return tracks;
            }
        }


        public bool TrackHidden
        {
            get { return trackHidden; }
            set
            {
                trackHidden = value;
                fireChanged();
            }
        }


        public bool TrackDimmed
        {
            get { return trackDimmed; }
            set
            {
                trackDimmed = value;
                fireChanged();
            }
        }


        public bool TrackHilited
        {
            get { return trackHilited; }
            set
            {
                trackHilited = value;
                fireChanged();
            }
        }


        public int IndentationLevel
        {
            get
            {
                return indentationLevel;
            }
            set
            {
                indentationLevel = value;
                fireChanged();
            }
        }


        public TrackReference TrackReference
        {
            get { return trackReference; }
            private set
            {
                trackReference = new TrackReference(value);
                fireChanged();
            }
        }


        public ScenarioEventZone ZoneType
        {
            get
            {
                return trackReference.ZoneType;
            }
        }

        /// <summary>
        /// Only Global and Person zones can hold assessment markers. Every other zone type returns
        /// false.
        /// </summary>
        public bool CanTrackHoldAssessmentMarkers
        {
            get
            {
                return trackReference.ZoneType == ScenarioEventZone.Global || trackReference.ZoneType == ScenarioEventZone.Person;
            }
        }


        public string ZoneTitle
        {
            get
            {
                return trackReference.ZoneTitle;
            }
        }


        public TrackType TrackType
        {
            get
            {
                return trackType;
            }
        }


        public List<TrackRowId> TrackRowIds
        {
            get { return rowsModel.TrackRowIds; }
        }


        public TrackRowModel GetRowModelFor(TrackRowId rowId)
        {
            return rowsModel.GetRowModelFor(rowId);
        }


        /// <summary>
        /// The rows model raises its own event when visibility actually changes, and that event is
        /// forwarded as OnHeightChanged. This call then raises OnHeightChanged once more, whether
        /// or not anything changed.
        /// </summary>
        public void SetTrackRowVisible(TrackRowId rowId, bool visible)
        {
            rowsModel.SetTrackRowVisible(rowId, visible);
            fireHeightChanged();
        }


        /// <summary>
        /// Raises the whole track's detail level to High rather than touching the given row. Each
        /// row whose level compares at or below High becomes visible.
        /// </summary>
        public void EnsureTrackRowVisible(TrackRowId rowId)
        {
            RowDetailLevel = TrackRowDetailLevel.High;
        }


        private void fireChanged()
        {
            if (OnChanged != null)
            {
                OnChanged(this, null);
            }
        }


        private void fireHeightChanged()
        {
            if (OnHeightChanged != null)
            {
                OnHeightChanged(this, null);
            }
        }


        /// <summary>
        /// Pre-order walk: this track first, then each sub-track's subtree in title order. For
        /// example, A with sub-tracks "b" (which has child "c") and "a2" flattens to A, a2, b, c.
        /// </summary>
        public TrackModel[] FlattenTrackHierarchyToList()
        {
            List<TrackModel> list = new List<TrackModel>() { this };
            foreach (TrackModel subTrack in subTracks.Values)
            {
                TrackModel[] subTrackList = subTrack.FlattenTrackHierarchyToList();
                list.AddRange(subTrackList);
            }
            return list.ToArray();
        }


        public void AddTrackRow(TrackRowId rowId, TrackRowDetailLevel rowDetailLevel)
        {
            rowsModel.AddTrackRow(new TrackRowModel(rowId, rowDetailLevel));
        }


        public TrackRowDetailLevel RowDetailLevel
        {
            get { return rowsModel.RowDetailLevel; }
            set { rowsModel.RowDetailLevel = value; }
        }


        public bool HasExtraDetailedRows
        {
            get { return rowsModel.HasExtraDetailedRows; }
        }


        /// <summary>
        /// Sums the skin's height for each row that exists and is visible. For example, visible
        /// rows of 20 and 30 plus a hidden row of 40 give 50. With no visible rows the result is 0.
        /// </summary>
        public int CalculateTrackHeight(ITimelineSkin timelineSkin, TimelineEditorMode editorMode, ScenarioType scenarioType)
        {
            int trackHeight = 0;
            foreach (TrackRowId rowId in TrackRowIds)
            {
                TrackRowModel row = GetRowModelFor(rowId);
                if (row == null || row.Visible == false)
                {
                    continue;
                }

                trackHeight += timelineSkin.GetTrackRowHeight(editorMode, scenarioType, this, rowId);
            }
            return trackHeight;
        }


        public bool IsTrackRowVisible(TrackRowId rowId)
        {
            return rowsModel.IsTrackRowVisible(rowId);
        }


        public void RenameTrackReference(TrackSpecification oldValue, TrackSpecification newValue)
        {
            // Tracks with an empty TrackId are never renamed. The recursion below still reaches
            // their sub-tracks.
            if (TrackReference.TrackId != Guid.Empty)
            {
                if (TrackReference.TrackId == oldValue.TrackReference.TrackId)
                {
                    // Goes through the private setter, which stores a new reference and raises
                    // OnChanged.
                    TrackReference = newValue.TrackReference;
                }
            }

            foreach (TrackModel subTrack in subTracks.Values)
            {
                subTrack.RenameTrackReference(oldValue, newValue);
            }
        }
    }
}
