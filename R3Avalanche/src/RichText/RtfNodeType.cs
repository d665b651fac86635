namespace R3.Avalanche.RichText
{
    /// <summary>
    /// The type of a node in an Rtf Tree
    /// </summary>
    public enum RtfNodeType
    {
        /// <summary>
        /// A root rtf tree node
        /// </summary>
        Root,

        /// <summary>
        /// A node in the tree that represents an alphabetic keyword
        /// </summary>
        Keyword,

        /// <summary>
        /// A node in the tree that represents a symbol control word
        /// </summary>
        Control,

        Text,

        /// <summary>
        /// None follows this member, so an unset RtfNodeType is Root rather than None; set the type
        /// explicitly.
        /// </summary>
        Group,

        /// <summary>
        /// Not yet assigned
        /// </summary>
        None
    }
}
