namespace R3.Avalanche.Types
{
    /// <summary>
    /// Text is 0, so an unset content type is treated as plain text.
    /// </summary>
    public enum TextContentType
    {
        /// <summary>
		/// Avalanche uses Text as a default text container
        /// </summary>
        Text,

        /// <summary>
		/// Allows system to automatically convert text to RTF or plain text
        /// </summary>
        Rtf,

        /// <summary>
		/// Allows system to automatically convert text to html
        /// </summary>
        Html,
    }
}
