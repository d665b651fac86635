namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Notifies listeners that some item in the collection has changed.
    /// </summary>
    public delegate void InfoBankEventHandler(object sender, InfoChangeEventArgs args);
}
