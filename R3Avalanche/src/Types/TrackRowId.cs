/*
 * Row ids of a track view, from MainRow (0) to SeparatorRow (6).
 */
namespace R3.Avalanche.Types
{
    public enum TrackRowId
    {
        MainRow,

        ActionsRow,

        AudioRow,

        WhiteboardsRow,

        ScoresRow,

        CommentsRow,

        SeparatorRow,
    }
}
