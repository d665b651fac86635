namespace R3.Avalanche.RichText
{
    /// <summary>
    /// The type of an extracted token from a Rtf format stream
    /// </summary>
    public enum RtfTokenType
    {
        /// <summary>
        /// Undefined/unset
        /// </summary>
        None,

        /// <summary>
        /// An alphabetic keyword
        /// </summary>
        Keyword,

        /// <summary>
        /// A symbol control word
        /// </summary>
        Control,

        /// <summary>
        /// Raw text in the document
        /// </summary>
        Text,

        /// <summary>
        /// End of the input stream
        /// </summary>
        Eof,

        /// <summary>
        /// Encapsulating group open
        /// </summary>
        GroupStart,

        /// <summary>
        /// Encapsulating group close
        /// </summary>
        GroupEnd
    }
}
