namespace R3.Avalanche.Client.Reporting.Word2007Export
{
    /// <summary>
    /// Represents the actual horizontal alignment of the paragraph.
    /// </summary>
    /// <remarks>
    /// http://msdn.microsoft.com/en-us/library/bb221880.aspx.
    /// </remarks>
    public enum HorizontalAlignment
    {
        /// <summary>
        /// Left is 0, so an unset field of this type means left alignment.
        /// </summary>
        Left,
        Center,
        Right
    }
}
