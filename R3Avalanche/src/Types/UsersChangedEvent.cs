namespace R3.Avalanche.Types
{
    /// <summary>
    /// Notifies listeners that the set of known users has changed.
    /// </summary>
    public delegate void UsersChangedEventHandler(object sender, UsersChangedEventArgs args);
}
