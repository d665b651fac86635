namespace R3.Avalanche.Types
{
    /// <summary>
    /// Notifies listeners that the set of available scenarios has changed.
    /// </summary>
    public delegate void ScenariosChangedEventHandler(object sender, ScenariosChangedEventArgs args);
}
