namespace R3.Avalanche.Types
{
    /// <summary>
    /// Handler for events raised by the app window manager
    /// </summary>
    public delegate void AppWindowManagerEventHandler(object sender, AppWindowManagerEventArgs args);

    /// <summary>
    /// The kind of event raised by the app window manager
    /// </summary>
    public enum AppWindowManagerEventType
    {
        /// <summary>
        /// Values follow declaration order, so add new event kinds at the end.
        /// </summary>
        WindowOpened,
        WindowClosed,
        WindowActivated,
        WindowCaptionChanged
    }
}
