namespace R3.Avalanche.Types
{
    /// <summary>
    /// A palette entry offered on the assessment (review) screen rather than the designer.
    /// </summary>
    public interface IAssessmentPaletteItem : IPaletteItemModel
    {
    }
}
