namespace R3.Avalanche.Whiteboard
{
    /// <summary>
    /// How the view moves from one board to another.
    /// </summary>
    public enum WhiteboardSwitchTransition
    {
        DifferentOwner,
        SlideLeft,
        SlideRight
    }
}
