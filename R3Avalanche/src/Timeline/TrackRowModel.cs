/*
 * One row of a track: a fixed id and detail level, plus a visibility flag that starts true.
 */
using R3.Avalanche.Types;

namespace R3.Avalanche.Timeline
{
    public class TrackRowModel
    {
        private TrackRowId rowId;
        private bool visible;
        private TrackRowDetailLevel rowDetailLevel;

        public TrackRowModel(TrackRowId rowId, TrackRowDetailLevel rowDetailLevel)
        {
            this.rowId = rowId;
            this.visible = true;
            this.rowDetailLevel = rowDetailLevel;
        }

        public TrackRowId RowId
        {
            get { return rowId; }
        }


        public bool Visible
        {
            get { return visible; }
        }


        public TrackRowDetailLevel RowDetailLevel
        {
            get { return rowDetailLevel; }
        }


        /// <summary>
        /// Internal so that visibility is changed through TrackRowsModel, which raises the change
        /// event.
        /// </summary>
        internal void setTrackRowVisible(bool visible)
        {
            this.visible = visible;
        }
    }
}
