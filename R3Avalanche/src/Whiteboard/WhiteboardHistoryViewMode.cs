namespace R3.Avalanche.Whiteboard
{
    /// <summary>
    /// What a whiteboard review shows: each board as it was at the end of the exercise, or as it
    /// was at the selected time.
    /// </summary>
    public enum WhiteboardHistoryViewMode
    {
        ViewFinalStates,
        ViewStatesAtCurrentTime
    }
}
