namespace R3.Avalanche.Types
{
    /// <summary>
    /// A palette entry offered on the scenario designer's screen, keyed by the inject type it creates.
    /// </summary>
    public interface IDesignerPaletteItem : IPaletteItemModel
    {
    }
}
