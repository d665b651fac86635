namespace R3.Avalanche.Utils
{
    /// <summary>
    /// One element of a TextPaintHelper: a text line, a gap or a horizontal rule.
    /// </summary>
    internal interface ITextPaintHelperElement
    {
    }
}
