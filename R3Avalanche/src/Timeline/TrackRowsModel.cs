/*
 * Keeps an ordered list of a track's rows and the current detail level, and raises
 * OnTrackRowsChanged when rows are added or their visibility changes. Between BeginUpdate and
 * EndUpdate, changes only set a pending flag. EndUpdate then raises at most one event for the
 * whole batch.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.Timeline
{
    public class TrackRowsModel
    {
        private readonly List<TrackRowModel> trackRows;
        
        private TrackRowDetailLevel rowDetailLevel;

        private bool updating;
        private bool pending_change_event;

        public event EventHandler OnTrackRowsChanged;
        
        public TrackRowsModel()
        {
            trackRows = new List<TrackRowModel>();
            rowDetailLevel = TrackRowDetailLevel.High;
        }


        /// <summary>
        /// Calls do not nest: a second BeginUpdate is ignored, and the first EndUpdate ends the
        /// batch.
        /// </summary>
        public void BeginUpdate()
        {
            if (!updating)
            {
                updating = true;
                pending_change_event = false;
            }
        }


        /// <summary>
        /// Raises one event only if something changed during the batch. Calling it without
        /// BeginUpdate is harmless.
        /// </summary>
        public void EndUpdate()
        {
            updating = false;
            if (pending_change_event) { fireTrackRowsChangedEvent(); }
            pending_change_event = false;
        }

        
        public void AddTrackRow(TrackRowModel trackRow)
        {
            trackRows.Add(trackRow);
            handleTrackRowsChanged();            
        }


        public List<TrackRowId> TrackRowIds
        {
            get
            {
                List<TrackRowId> ids = new List<TrackRowId>();
                foreach (TrackRowModel row in trackRows)
                {
                    ids.Add(row.RowId);
                }
                return ids;
            }
        }


        public TrackRowDetailLevel RowDetailLevel
        {
            get { return rowDetailLevel; }
            set
            {
                // Opens its own batch only when none is open, so its EndUpdate cannot close a
                // caller's outer batch. Many row toggles then produce one event.
                bool isAlreadyUpdating = updating;
                if (!isAlreadyUpdating) BeginUpdate();

                foreach (TrackRowModel row in trackRows)
                {
                    // A row stays visible exactly when its own level compares less than or equal
                    // to the new level. For example, a Low row stays visible when the level is set
                    // to Low.
                    SetTrackRowVisible(row.RowId, row.RowDetailLevel <= value);
                }

                rowDetailLevel = value;

                if (!isAlreadyUpdating) EndUpdate();
            }
        }


        /// <summary>
        /// True if any row's level compares above Low.
        /// </summary>
        public bool HasExtraDetailedRows
        {
            get
            {
                foreach (TrackRowModel row in trackRows)
                {
                    if (row.RowDetailLevel > TrackRowDetailLevel.Low)
                    {
                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Rows are matched by id. The first row with that id is changed, an unknown id is ignored,
        /// and setting the current value raises no event.
        /// </summary>
        public void SetTrackRowVisible(TrackRowId rowId, bool visible)
        {
            TrackRowModel row = findRowModel(rowId);
            if (row != null && row.Visible != visible)
            {
                row.setTrackRowVisible(visible);
                handleTrackRowsChanged();
            }
        }


        private TrackRowModel findRowModel(TrackRowId rowId)
        {
            foreach (TrackRowModel rowModel in trackRows)
            {
                if (rowModel.RowId == rowId)
                {
                    return rowModel;
                }
            }
            return null;
        }


        private void handleTrackRowsChanged()
        {
            if (updating)
            {
                pending_change_event = true;
                return;
            }

            fireTrackRowsChangedEvent();
        }
        

        private void fireTrackRowsChangedEvent()
        {
            if (OnTrackRowsChanged != null)
            {
                OnTrackRowsChanged(this, null);
            }
        }

        public TrackRowModel GetRowModelFor(TrackRowId rowId)
        {
            return findRowModel(rowId);
        }


        public bool IsTrackRowVisible(TrackRowId rowId)
        {
            TrackRowModel row = findRowModel(rowId);
            return row != null && row.Visible;
        }
    }
}
