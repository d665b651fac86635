namespace R3.Avalanche.Types
{
    /// <summary>
    /// SessionChangedState is 0, so an unset news type reads as a state change.
    /// </summary>
    public enum SessionNewsType
    {
        /// <summary>
        /// Occurs when a session changes state that we need to take notice of, eg: paused or ending soon.
        /// </summary>
        SessionChangedState,

        /// <summary>
        /// Occurs when the server decides to put all session managers to sleep, and will call in again when it's important to wake us.
        /// </summary>
        SessionsPutToSleep,
    }
}
